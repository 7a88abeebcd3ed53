using System.Collections.Generic;

namespace NeuroNodeController.Bluetooth
{
    public class NeuroNodeDeviceCache
    {
        public static Dictionary<string, NeuroNodeDevice> _devices = new Dictionary<string, NeuroNodeDevice>();

        public NeuroNodeDeviceCache()
        {

        }

        public static void AddDevice(NeuroNodeDevice device)
        {
            _devices[device._deviceInformation.Id] = device;
        }

        public static NeuroNodeDevice GetDevice(string Id)
        {
            NeuroNodeDevice device;
            _devices.TryGetValue(Id, out device);
            return device;
        }

        public static void RemoveDevice(string Id)
        {
            _devices.Remove(Id);
        }

        public static void DisposeAndRemoveDevice(string Id)
        {
            var device = GetDevice(Id);
            if (device != null)
            {
                device.Dispose();
            }
            RemoveDevice(Id);
        }

        public static void DisposeDevices()
        {
            foreach (var device in _devices.Values)
            {
                device.Dispose();
            }
        }
    }
}
