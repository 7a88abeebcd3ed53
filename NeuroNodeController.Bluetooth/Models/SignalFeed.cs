/*
 * Holds one sample from the node's feed: timestamp, raw hex text, amplitude and threshold,
 * accelerometer axes, activity figures and signal-off level. It can be written as readable text or
 * a CSV row, or copied.
 */
using NeuroNodeController.Bluetooth.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Models
{
    public class SignalFeed
    {
        public DateTime Timestamp { get; set; }
        public string Hex { get; set; }
        public double Amplitude { get; set; }
        public double Threshold { get; set; }
        public double AccelXCoord { get; set; }
        public double AccelYCoord { get; set; }
        public double AccelZCoord { get; set; }
        public double SignalOff { get; set; }
        public double AccelActivity { get; set; }
        public double AccelAverage { get; set; }
        public double AccelDelta { get; set; }

        public override string ToString()
        {
            return "amplitude : " + Amplitude + ", threshold : " + Threshold + ", accelX : " + AccelXCoord + ", accelY : " + AccelYCoord + ", accelZ : " + AccelZCoord + ", signalOff : " + SignalOff + ", accelActivity : " + AccelActivity + ", accelActivityAverage : " + AccelAverage + ", accelActivityDelta : " + AccelDelta;
        }

        public string ToCsv()
        {
            // Uses the invariant culture so decimals always use a dot and never clash with the
            // comma separator. The columns are date, time with milliseconds, the quoted hex, then
            // the nine numeric values in declaration order.
            return FormattableString.Invariant($"{Timestamp:yyyy-MM-dd},{Timestamp:HH\\:mm\\:ss.fff},\"{Hex}\",{Amplitude},{Threshold},{AccelXCoord},{AccelYCoord},{AccelZCoord},{SignalOff},{AccelActivity},{AccelAverage},{AccelDelta}");
        }

        public SignalFeed ToSignalFeed()
        {
            // Returns a shallow copy. Every field is a value type or a string, so later changes to
            // this instance do not affect the copy.
            return (SignalFeed)MemberwiseClone();
        }
    }
}
