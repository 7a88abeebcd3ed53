/*
 * Reads and writes the device name, firmware version and battery level kept in the per-user Data
 * settings. Each update is written to disk at once. The name and version reads turn empty strings
 * into null.
 */
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Data.Daos
{
    public class NeuroNodeInfoDao : INeuroNodeInfoDao
    {
        public double RetrieveBatteryStatus()
        {
            // This value is not mapped to null. Before any update, the setting's default gives
            // double.NaN, so callers must test it with double.IsNaN.
            return Settings.Default.BatteryStatus;
        }

        public string RetrieveName()
        {
            var name = Settings.Default.NeuroNodeName;
            // The setting defaults to an empty string, so an unset name comes back as null rather
            // than "".
            return String.IsNullOrEmpty(name) ? null : name;
        }

        public string RetrieveFirmwareVersion()
        {
            var firmwareVersion = Settings.Default.FirmwareVersion;
            return String.IsNullOrEmpty(firmwareVersion) ? null : firmwareVersion;
        }

        public void UpdateBatteryStatus(double batteryStatus)
        {
            Settings.Default.BatteryStatus = batteryStatus;
            // Save persists every per-user setting, not just this one, so any other pending change
            // is written too.
            Settings.Default.Save();
        }

        public void UpdateName(string name)
        {
            Settings.Default.NeuroNodeName = name;
            Settings.Default.Save();
        }

        public void UpdateFirmwareVersion(string firmwareVersion)
        {
            Settings.Default.FirmwareVersion = firmwareVersion;
            Settings.Default.Save();
        }
    }
}
