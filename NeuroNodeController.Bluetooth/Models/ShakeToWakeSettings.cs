/*
 * Converts between a slider position from 0 to 1000 and the low and high shake-to-wake levels sent
 * to the node. The low level runs from 50 to 1000 and the high level from 100 to 1500.
 */
using System;

namespace NeuroNodeController.Bluetooth.Models
{
    public class ShakeToWakeSettings
    {
        private const int lowMin = 50;
        private const int lowMax = 100;
        private const int highMin = 1000;
        private const int highMax = 1500;

        public UInt16 Low { get; set; }
        public UInt16 High { get; set; }

        public UInt16 ToSlider()
        {
            // Inverts SliderToLow using integer arithmetic and Low alone. For example, low 525
            // gives 1000 × 475 / 950 = 500; lows under 50 clamp to 0.
            return Convert.ToUInt16(Math.Max(0, highMin * (Low - lowMin) / (highMin - lowMin)));
        }

        public static UInt16 SliderToLow(UInt16 sliderVal)
        {
            // Slider 500 gives a low of 50 + 950 × 0.5 = 525. The matching high is 100 + 1400 ×
            // 0.5 = 800.
            return Convert.ToUInt16(lowMin + (highMin - lowMin) * (sliderVal * 0.001));
        }

        public static UInt16 SliderToHigh(UInt16 sliderVal)
        {
            return Convert.ToUInt16(lowMax + (highMax - lowMax) * (sliderVal * 0.001));
        }

        public override string ToString()
        {
            return "low : " + Low + ", high: " + High;
        }
    }
}
