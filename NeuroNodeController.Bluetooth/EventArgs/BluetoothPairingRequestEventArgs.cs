/*
 * Identifies a device that requests pairing by its Id and Name; both stay null until assigned.
 */
using System;

using NeuroNodeController.Data.Models;
using Windows.Devices.Enumeration;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class BluetoothPairingRequestEventArgs : System.EventArgs
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
