/*
 * Pairs a threshold with a signal-off level and formats both as text.
 */
namespace NeuroNodeController.Bluetooth.Models
{
    public class SignalFeedSettings
    {
        public double Threshold { get; set; }
        public double SignalOff { get; set; }

        public override string ToString()
        {
            return "threshold : " + Threshold + ", signalOff : " + SignalOff;
        }
    }
}
