/*
 * Passes the raw notification bytes; the array reference is stored, not copied.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class NotificationReceivedEventArgs : System.EventArgs
    {
        public byte[] Bytes { get; set; }
    }
}
