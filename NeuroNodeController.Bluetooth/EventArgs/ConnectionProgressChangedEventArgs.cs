/*
 * Reports a ConnectorStatus step, from NONE through CONNECTED, together with a message.
 */
using NeuroNodeController.Bluetooth.Models;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class ConnectionProgressChangedEventArgs : System.EventArgs
    {
        public ConnectorStatus Status { get; set; }
        public string Message { get; set; }
    }
}
