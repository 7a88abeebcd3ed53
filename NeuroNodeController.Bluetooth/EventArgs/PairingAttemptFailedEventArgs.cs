/*
 * Holds a pairing failure message; like the connection failure type, it is a plain class.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class PairingAttemptFailedEventArgs
    {
        public string Message { get; set; }
    }
}
