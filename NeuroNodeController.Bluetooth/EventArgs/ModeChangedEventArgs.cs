/*
 * Carries the device mode as text, exactly as given.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class ModeChangedEventArgs : System.EventArgs
    {
        public string Mode { get; set; }
    }
}
