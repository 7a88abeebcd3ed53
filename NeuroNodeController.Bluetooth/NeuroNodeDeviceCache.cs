/*
 * Keeps initialized devices in one static, thread-safe map keyed by their DeviceInformation id,
 * shared by the whole process. The watcher adds valid devices here; the remove methods let callers
 * drop entries with or without disposing them.
 */
using System.Collections.Concurrent;

namespace NeuroNodeController.Bluetooth
{
    public class NeuroNodeDeviceCache
    {
        public static ConcurrentDictionary<string, NeuroNodeDevice> _devices = new ConcurrentDictionary<string, NeuroNodeDevice>();

        public NeuroNodeDeviceCache()
        {

        }

        public static void AddDevice(NeuroNodeDevice device)
        {
            // Indexer assignment replaces an existing entry with the same id without disposing the
            // old device.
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
            _devices.TryRemove(Id, out _);
        }

        /// <summary>
        /// Works even for unknown ids: nothing is disposed and the remove is a no-op.
        /// </summary>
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
            _devices.Clear();
        }
    }
}
