/*
 * Holds one snapshot of signal-feed values, amplitude, thresholds and accelerometer readings, and
 * implements ICloneable so a receiver can keep its own copy.
 */
using System;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class SignalFeedChangedEventArgs : System.EventArgs, ICloneable
    {
        /// <summary>
        /// A shallow MemberwiseClone is a full copy here because every property is a double.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public double Amplitude { get; set; }
        public double Threshold { get; set; }
        public double AccelX { get; set; }
        public double AccelY { get; set; }
        public double AccelZ { get; set; }
        public double SignalOff { get; set; }
        public double AccelActivity { get; set; }
        public double AccelAverage { get; set; }
        public double AccelDelta { get; set; }
        public double LastAccelAverage { get; set; }
    }
}
