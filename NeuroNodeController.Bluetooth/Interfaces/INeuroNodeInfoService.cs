/*
 * Info lookups: maximum microvolts by serial number, the firmware version, and a battery image
 * URI, optionally for a given status.
 */
namespace NeuroNodeController.Bluetooth.Interfaces
{
    public interface INeuroNodeInfoService
    {
        double RetrieveMaxMicrovolts(string serialNumber);
        string RetrieveFirmwareVersion();
        string BuildBatteryImageUriString();
        string BuildBatteryImageUriString(double batteryStatus);
    }
}
