/*
 * INeuroNodeConnection uses this type for both SaveSignalFeedFailed and SaveCalibrationFailed.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class SaveSignalFeedFailedEventArgs
    {
        public string Message { get; set; }
    }
}
