using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Services
{
    /// <summary>
    /// Small service layer for Bluetooth-related business logic that shouldn't live in the view model.
    /// Using a service layer makes it easier to unit test en isolate functionality.
    /// </summary>
    public class NeuroNodeInfoService : INeuroNodeInfoService
    {
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }

        public NeuroNodeInfoService(INeuroNodeInfoDao neuroNodeInfoDao)
        {
            NeuroNodeInfoDao = neuroNodeInfoDao;
        }

        public string BuildBatteryImageUriString()
        {
            return BuildBatteryImageUriString(NeuroNodeInfoDao.RetrieveBatteryStatus());
        }

        public string RetrieveFirmwareVersion()
        {
            return NeuroNodeInfoDao.RetrieveFirmwareVersion();
        }

        /// <summary>
        /// Each 0.1 V band below 4.2 V selects one icon. For example, 3.65 gives battery-4 and 4.15
        /// gives battery-9. Anything below 3.4, including 0 and negative values, gives battery-1.
        /// Values from 4.2 up to but not including 100 give battery-10. Values of 100 or more, and
        /// NaN, keep battery-unknown.
        /// </summary>
        public string BuildBatteryImageUriString(double batteryStatus)
        {
            // Determine battery icon based on % remaining. The value read from the NeuroNode is maybe inaccurate, especially as the real batt level drops. It may
            // be good to note from testing what each voltage reads for a specific node/firmware as this will improve the indicator accuracy.
            string batteryImageUriString = "/Images/battery-unknown.png";
            if (batteryStatus < 3.400)
            {
                batteryImageUriString = "/Images/battery-1.png";
            }
            else if (batteryStatus < 3.500)
            {
                batteryImageUriString = "/Images/battery-2.png";
            }
            else if (batteryStatus < 3.600)
            {
                batteryImageUriString = "/Images/battery-3.png";
            }
            else if (batteryStatus < 3.700)
            {
                batteryImageUriString = "/Images/battery-4.png";
            }
            else if (batteryStatus < 3.800)
            {
                batteryImageUriString = "/Images/battery-5.png";
            }
            else if (batteryStatus < 3.900)
            {
                batteryImageUriString = "/Images/battery-6.png";
            }
            else if (batteryStatus < 4.000)
            {
                batteryImageUriString = "/Images/battery-7.png";
            }
            else if (batteryStatus < 4.100)
            {
                batteryImageUriString = "/Images/battery-8.png";
            }
            else if (batteryStatus < 4.200)
            {
                batteryImageUriString = "/Images/battery-9.png";
            }
            else if (batteryStatus < 100)
            {
                batteryImageUriString = "/Images/battery-10.png";
            }

            return batteryImageUriString;
        }

        /// <summary>
        /// A temporary NeuroNodeInfo holding only the serial number is created, so the result
        /// depends on the serial number alone.
        /// </summary>
        public double RetrieveMaxMicrovolts(string serialNumber)
        {
            return new NeuroNodeInfo { SerialNumber = serialNumber }.MaxMicrovolts;
        }
    }
}
