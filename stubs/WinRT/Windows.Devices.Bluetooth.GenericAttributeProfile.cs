// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile (Windows Runtime): the GATT service and characteristics
// of the simulated NeuroNode (see SimulatedNeuroNode): writes go to the node as commands, its notifications come back
// through ValueChanged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using WinRT.Simulation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattWriteOption
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1
    }

    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify = 1
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(IReadOnlyList<GattDeviceService> services)
        {
            Services = services;
        }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly Dictionary<Guid, GattCharacteristic> _characteristics = new Dictionary<Guid, GattCharacteristic>();

        internal GattDeviceService(BluetoothLEDevice device)
        {
            Device = device;
        }

        internal BluetoothLEDevice Device { get; }

        internal bool IsClosed { get; private set; }

        /// <summary>
        /// The write or the notify characteristic of the NeuroNode service; Unreachable with an empty list for any other
        /// UUID, or when the node cannot be reached.
        /// </summary>
        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode)
        {
            var characteristics = new List<GattCharacteristic>();
            // cacheMode is ignored, and a UUID the service lacks gives Unreachable here, where
            // Windows answers Success with an empty list.
            if (IsClosed || Device.IsClosed || !Device.Node.IsReachable ||
                (characteristicUuid != SimulatedNeuroNode.WriteUuid && characteristicUuid != SimulatedNeuroNode.NotifyUuid))
            {
                return Task.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, characteristics));
            }

            lock (_characteristics)
            {
                if (!_characteristics.TryGetValue(characteristicUuid, out var characteristic))
                {
                    characteristic = new GattCharacteristic(this, characteristicUuid);
                    _characteristics[characteristicUuid] = characteristic;
                }
                characteristics.Add(characteristic);
            }
            return Task.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics));
        }

        /// <summary>
        /// Only marks the service closed, after which its calls answer Unreachable; on Windows,
        /// calls on a closed service throw ObjectDisposedException instead.
        /// </summary>
        public void Dispose()
        {
            IsClosed = true;
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly GattDeviceService _service;
        private readonly Guid _uuid;

        internal GattCharacteristic(GattDeviceService service, Guid uuid)
        {
            _service = service;
            _uuid = uuid;
        }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal bool IsOpen => !_service.IsClosed && !_service.Device.IsClosed;

        /// <summary>
        /// Switches the notifications of the notify characteristic on (Notify) or off.
        /// </summary>
        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
            GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            var node = _service.Device.Node;
            if (!IsOpen || !node.IsReachable)
            {
                return Task.FromResult(GattCommunicationStatus.Unreachable);
            }
            if (_uuid != SimulatedNeuroNode.NotifyUuid)
            {
                return Task.FromResult(GattCommunicationStatus.ProtocolError);
            }

            node.SetNotifications(this, clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify);
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// Hands the bytes to the node as one command; its reply, if any, comes later through the notify characteristic.
        /// </summary>
        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            var node = _service.Device.Node;
            if (!IsOpen || !node.IsReachable)
            {
                return Task.FromResult(GattCommunicationStatus.Unreachable);
            }
            if (_uuid != SimulatedNeuroNode.WriteUuid)
            {
                return Task.FromResult(GattCommunicationStatus.ProtocolError);
            }

            // Only the stub's own ByteBuffer gets through this cast, where Windows takes any
            // IBuffer. The write option is ignored, and the status comes from the node's Receive;
            // Windows waits for the device's acknowledgement only with WriteWithResponse.
            return Task.FromResult(node.Receive(((ByteBuffer)value).ToArray())
                ? GattCommunicationStatus.Success
                : GattCommunicationStatus.Unreachable);
        }

        internal void OnValueChanged(byte[] bytes)
        {
            ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(bytes)));
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }
}
