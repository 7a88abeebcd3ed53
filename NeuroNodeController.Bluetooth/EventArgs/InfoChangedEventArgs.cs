/*
 * One argument carries firmware version, serial number, battery status and maximum microvolts
 * together.
 */
using System;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class InfoChangedEventArgs : System.EventArgs
    {
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public double BatteryStatus { get; set; }
        public double MaxMicrovolts { get; set; }
    }
}
