/*
 * Declares reads and writes for device details (battery status, name and firmware version) as
 * matching Retrieve and Update pairs.
 */
namespace NeuroNodeController.Data.Interfaces
{
    public interface INeuroNodeInfoDao
    {
        double RetrieveBatteryStatus();

        string RetrieveName();

        string RetrieveFirmwareVersion();

        void UpdateBatteryStatus(double batteryStatus);

        void UpdateName(string name);

        void UpdateFirmwareVersion(string firmwareVersion);
    }
}
