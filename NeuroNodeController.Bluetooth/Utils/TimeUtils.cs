/*
 * Returns the whole milliseconds elapsed since a DateTime, measured against the local clock.
 */
using System;

namespace NeuroNodeController.Bluetooth.Utils
{
    public class TimeUtils
    {
        public static long MillisSince(DateTime dateTime)
        {
            return (DateTime.Now - dateTime).Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
