/*
 * The constructor sets only IsConnected, so NeuroNodeName stays null unless it is assigned.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class ConnectionStatusChangedEventArgs : System.EventArgs
    {
        public bool IsConnected { get; set; }
        public string NeuroNodeName { get; set; }

        public ConnectionStatusChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
