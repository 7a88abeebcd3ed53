/*
 * Carries a failure message; unlike most argument types here, it does not derive from
 * System.EventArgs.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class ConnectionAttemptFailedEventArgs
    {
        public string Message { get; set; }
    }
}
