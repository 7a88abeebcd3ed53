/*
 * Keeps what is known about a node: its battery reading, firmware version and serial number.
 * Setting the firmware version sorts it into a series by its first letter and derives the flags
 * named for firmware older or newer than the app. Setting the serial number derives MaxMicrovolts,
 * the full-scale value that SignalFeedUtils uses to convert between microvolts and A/D units.
 */
using NeuroNodeController.Data.Models;
using System.Linq;

namespace NeuroNodeController.Bluetooth.Models
{
    public class NeuroNodeInfo
    {
        private double batteryStatus;
        private string firmwareVersion;
        /// <summary>
        /// These derived firmware values have no public setters and change only when
        /// FirmwareVersion is assigned.
        /// </summary>
        private FirmwareVersionSeries firmwareVersionSeries;
        private bool firmwareOlderThanApp;
        private bool firmwareNewerThanApp;
        private string serialNumber;

        public double BatteryStatus { get => batteryStatus; set => batteryStatus = value; }

        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }

            set
            {
                // The series and flags are recomputed only when the text changes, so assigning the
                // same version again does nothing. The new value must be non-empty, because its
                // first character is read.
                if (value != firmwareVersion)
                {
                    firmwareVersion = value;
                    firmwareOlderThanApp = false;
                    firmwareNewerThanApp = false;

                    // Only the upper-cased first character decides the series. Letters before H
                    // give PRE_H, H to J give H, and K, L and M map to their own series; for
                    // example, "k2" gives K and "N1" gives NEXT.
                    var first = firmwareVersion.Substring(0, 1).ToUpper();

                    if (first.CompareTo("H") < 0)
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.PRE_H;
                    }
                    else if (first.CompareTo("K") < 0)
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.H;
                    }
                    else if (first.CompareTo("K") == 0)
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.K;
                    }
                    else if (first.CompareTo("L") == 0)
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.L;
                    }
                    else if (first.CompareTo("M") == 0)
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.M;
                    }
                    else
                    {
                        firmwareVersionSeries = FirmwareVersionSeries.NEXT;
                    }

                    // Older means any series that sorts below H in FirmwareVersionSeries. Newer
                    // means NEXT only.
                    firmwareOlderThanApp = firmwareVersionSeries < FirmwareVersionSeries.H;
                    firmwareNewerThanApp = firmwareVersionSeries == FirmwareVersionSeries.NEXT;
                }
            }
        }

        public FirmwareVersionSeries FirmwareVersionSeries { get => firmwareVersionSeries; }

        public bool FirmwareOlderThanApp { get => firmwareOlderThanApp; }

        public bool FirmwareNewerThanApp { get => firmwareNewerThanApp; }

        /// <summary>
        /// Sets up MaxMicrovolts
        /// Serial numbers ending in "A" or "B" are "old standard" nodes with MaxMicrovolts 3500
        /// Serial numbers ending in "G" are "high standard" nodes with MaxMicrovolts 3648
        /// All other serial numbers are "ultra high count" nodes with MaxMicrovolts 4095
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
                // A null serial is stored but leaves MaxMicrovolts unchanged. The suffix check is
                // case-sensitive: "...G" gives 3648, while "...g" or "...C" fall through to 4095.
                if (value != null)
                {
                    if (value.EndsWith("A") || value.EndsWith("B"))
                    {
                        MaxMicrovolts = 3500;
                    }
                    else if (value.EndsWith("G"))
                    {
                        MaxMicrovolts = 3648;
                    }
                    else
                    {
                        MaxMicrovolts = 4095;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if serial number ends with a letter from A to F
        /// </summary>
        /// <returns></returns>
        public bool IsPreG()
        {
            // A null or empty serial returns false. The last character is compared raw, so a
            // lowercase letter is never pre-G.
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length > 0)
            {
                var lastChar = serialNumber.Last();
                return lastChar >= 'A' && lastChar <= 'F';
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stays at 4095 until a non-null serial number is set. This is the same value
        /// SignalFeedUtils assumes when no info is available.
        /// </summary>
        public double MaxMicrovolts { get; set; } = 4095;
    }
}
