/*
 * Holds the figures that one auto-calibration produces: the number of switch requests, signal
 * averages and maxima measured outside and inside switches, the chosen switching mode and scaling,
 * and the computed signal on and off levels.
 */
using NeuroNodeController.Data.Models;
using System.Collections.Generic;

namespace NeuroNodeController.Bluetooth.Models
{
    public class AutoCalibrationResult
    {
        public int SwitchRequests { get; set; }
        public double AverageOutsideSwitch { get; set; }
        public double MaximumOutsideSwitch { get; set; }
        public List<double> AverageInsideSwitches { get; set; }
        public List<double> MaximumInsideSwitches { get; set; }
        public double AverageOfAllInsideSwitches { get; set; }
        public double LowestOfAllMaximumInsideSwitches { get; set; }
        public SwitchingMode SwitchingMode { get; set; }
        public bool DynamicScaling { get; set; }
        public double CalculatedSignalOff { get; set; }
        public double CalculatedSignalOn { get; set; }

        /// <summary>
        /// Sets the counts and levels to zero and both lists to empty, so callers can add
        /// per-switch values without null checks.
        /// </summary>
        public AutoCalibrationResult()
        {
            SwitchRequests = 0;
            AverageOutsideSwitch = 0;
            MaximumOutsideSwitch = 0;
            AverageInsideSwitches = new List<double>(); ;
            MaximumInsideSwitches = new List<double>();
            AverageOfAllInsideSwitches = 0;
            LowestOfAllMaximumInsideSwitches = 0;
        }
    }
}
