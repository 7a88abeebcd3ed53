// Stand-in for Windows.Devices.Bluetooth (Windows Runtime): BluetoothLEDevice, opening the one simulated NeuroNode
// (see SimulatedNeuroNode) and reporting its connection status.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using WinRT.Simulation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly SimulatedNeuroNode _node;

        private BluetoothLEDevice(SimulatedNeuroNode node)
        {
            _node = node;
            DeviceInformation = new DeviceInformation(node, null);
        }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public string Name => _node.Name;

        public string DeviceId => _node.Id;

        public DeviceInformation DeviceInformation { get; }

        public BluetoothConnectionStatus ConnectionStatus =>
            _node.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        internal SimulatedNeuroNode Node => _node;

        internal bool IsClosed { get; private set; }

        /// <summary>
        /// Opens the simulated NeuroNode by its id; any other id finds nothing (null).
        /// </summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            var node = SimulatedNeuroNode.Instance;
            if (deviceId != node.Id)
            {
                return Task.FromResult<BluetoothLEDevice>(null);
            }

            var device = new BluetoothLEDevice(node);
            node.Open(device);
            return Task.FromResult(device);
        }

        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            return GetGattServicesForUuidAsync(serviceUuid, BluetoothCacheMode.Cached);
        }

        /// <summary>
        /// The NeuroNode service while the node is reachable; an empty list for any other UUID or when it is not.
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode)
        {
            // cacheMode is ignored, and the result carries no Status; on Windows, Uncached asks
            // the device itself, and the result reports a GattCommunicationStatus.
            var services = new List<GattDeviceService>();
            if (!IsClosed && _node.IsReachable && serviceUuid == SimulatedNeuroNode.ServiceUuid)
            {
                services.Add(new GattDeviceService(this));
            }
            return Task.FromResult(new GattDeviceServicesResult(services));
        }

        public void Dispose()
        {
            if (!IsClosed)
            {
                IsClosed = true;
                _node.Close(this);
            }
        }

        internal void OnConnectionStatusChanged()
        {
            if (!IsClosed)
            {
                ConnectionStatusChanged?.Invoke(this, null);
            }
        }
    }
}
