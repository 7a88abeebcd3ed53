using NeuroNodeController.Bluetooth.Models;
using System;

namespace NeuroNodeController.Bluetooth.Utils
{
    public class SignalFeedUtils
    {
        public static double ToMicrovolts(string hex, NeuroNodeInfo info)
        {
            return ToMicrovolts(ToADUnits(hex), info);
        }

        public static double ToADUnits(string hex)
        {
            // Hex is read as unsigned 64-bit; non-hex text throws FormatException.
            return Convert.ToDouble(Convert.ToUInt64(hex, 16));
        }

        public static double ToPercent(string hex)
        {
            // The value is in tenths of a percent, e.g. "3E8" = 1000 gives 100.0.
            return Convert.ToDouble(Convert.ToUInt64(hex, 16)) / 10.0;
        }

        public static double ToMicrovolts(double adUnits, NeuroNodeInfo info)
        {
            var maxMicrovolts = MaxMicrovoltsOf(info);
            // Maps maxMicrovolts AD units onto 800, e.g. with 4095, 4095 units give 800.0. A zero
            // maximum yields Infinity.
            var conversionFactor = 800.0 / maxMicrovolts;
            return adUnits * conversionFactor;
        }

        public static double MicrovoltsToAdUnits(double microvolts, NeuroNodeInfo info)
        {
            var maxMicrovolts = MaxMicrovoltsOf(info);
            // Inverse of ToMicrovolts, e.g. 800 with a maximum of 3500 gives 3500 AD units.
            var conversionFactor = maxMicrovolts / 800.0;
            return microvolts * conversionFactor;
        }

        /// <summary>
        /// Serial numbers ending in "A", "B" are "old standard" nodes with maxMicrovolts  3500
        /// Serial numbers ending in "G" are "high standard" nodes with maxMicrovolts 3648
        /// All other serial numbers are "ultra high count" nodes with maxMicrovolts 4095
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static double MaxMicrovoltsOf(NeuroNodeInfo info)
        {
            // Without info, the "ultra high count" maximum of 4095 is assumed.
            if (info == null)
            {
                return 4095;
            }
            return info.MaxMicrovolts;
        }

        public static double ToGs(double milliGs)
        {
            return milliGs / 1000.0;
        }

        public static double ToMilliGs(double gs)
        {
            return gs * 1000.0;
        }
    }
}
