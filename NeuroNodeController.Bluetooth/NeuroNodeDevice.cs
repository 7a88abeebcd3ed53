/*
 * Wraps one discovered Bluetooth LE device and its custom GATT service. Init opens the device by
 * id, finds the service and its notify and write characteristics, and turns on notifications. If
 * any step fails it disposes and clears the device and service, so callers must await Init and
 * then check IsValid before using the public handles. Dispose releases whatever Init managed to
 * open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using NeuroNodeController.Data;
using NeuroNodeController.Bluetooth.Utils;
using System.Collections.Concurrent;

namespace NeuroNodeController.Bluetooth
{
    public class NeuroNodeDevice : IDisposable
    {
        /// <summary>
        /// Public handles that stay null until Init fills them; IsValid requires all four except
        /// the DeviceInformation.
        /// </summary>
        public DeviceInformation _deviceInformation;
        public BluetoothLEDevice _device;
        public GattDeviceService _service;
        public GattCharacteristic _writeCharactericstic;
        public GattCharacteristic _notifyCharacteristic;

        /// <summary>
        /// UUIDs of the custom service and of its write and notify characteristics;
        /// NeuroNodeWatcher holds the same service UUID.
        /// </summary>
        private readonly Guid _serviceId = new Guid("5a03cbc1-5b93-3a27-a0b1-67694adeda75");
        private readonly Guid _writeId = new Guid("5a03cbc2-5b93-3a27-a0b1-67694adeda75");
        private readonly Guid _notifyId = new Guid("5a03cbc3-5b93-3a27-a0b1-67694adeda75");

        public NeuroNodeDevice(DeviceInformation deviceInformation)
        {
            this._deviceInformation = deviceInformation;
        }

        /// <summary>
        /// The null checks let Dispose run after a failed or partial Init; the characteristics are
        /// not disposed separately.
        /// </summary>
        public void Dispose()
        {
            if (this._service != null)
            {
                this._service.Dispose();
            }
            if (this._device != null)
            {
                this._device.Dispose();
            }
        }

        public bool IsValid()
        {
            return this._device != null &&
                this._service != null &&
                this._notifyCharacteristic != null &&
                this._writeCharactericstic != null;
        }

        public async Task Init()
        {
            // Any exception is swallowed here, so fields set before the throw stay set and the
            // caller only learns the outcome through IsValid.
            try
            {
                // FromIdAsync can yield null, in which case every handle stays null.
                _device = await BluetoothLEDevice.FromIdAsync(_deviceInformation.Id);
                if (_device != null)
                {
                    // A paired device is only used if it is already connected; an unpaired device
                    // goes straight on to service discovery.
                    if (_deviceInformation.Pairing.IsPaired)
                    {
                        if (_device.ConnectionStatus != BluetoothConnectionStatus.Connected)
                        {
                            _device.Dispose();
                            _device = null;
                            return;
                        }
                    }

                    _service = await GetService(_device);
                    if (_service == null)
                    {
                        _device.Dispose();
                        _device = null;
                        return;
                    }

                    _notifyCharacteristic = await GetNotifyCharacteristic(_service);

                    if (_notifyCharacteristic != null)
                    {
                        // Notifications are enabled by writing the client configuration
                        // descriptor; a failed write clears the field so the teardown below runs.
                        var status = await _notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                            GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (status != GattCommunicationStatus.Success)
                        {
                            _notifyCharacteristic = null;
                        }
                    }
                    // The write characteristic is looked up even when notify setup failed; if
                    // either one is missing, device and service are both disposed and nulled,
                    // leaving IsValid false.
                    _writeCharactericstic = await GetWriteCharacteristic(_service);

                    if (_notifyCharacteristic == null || _writeCharactericstic == null)
                    {
                        _device.Dispose();
                        _device = null;
                        _service.Dispose();
                        _service = null;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private async Task<GattDeviceService> GetService(BluetoothLEDevice device)
        {
            // Uncached mode asks the device itself instead of the system's GATT cache; only the
            // first matching service is used.
            var result = await device.GetGattServicesForUuidAsync(_serviceId, cacheMode: BluetoothCacheMode.Uncached);
            if (result != null && result.Services != null && result.Services.Count > 0)
            {
                return result.Services.First();
            }
            return null;
        }

        private async Task<GattCharacteristic> GetWriteCharacteristic(GattDeviceService service)
        {
            return await GetCharacteristic(_writeId, service);
        }

        private async Task<GattCharacteristic> GetNotifyCharacteristic(GattDeviceService service)
        {
            return await GetCharacteristic(_notifyId, service);
        }

        /// <summary>
        /// Any status other than Success gives null; a Success result with an empty list makes
        /// First throw, which ends Init through its catch.
        /// </summary>
        private async Task<GattCharacteristic> GetCharacteristic(Guid uuid, GattDeviceService service)
        {
            var result = await service.GetCharacteristicsForUuidAsync(uuid, cacheMode: BluetoothCacheMode.Uncached);
            if (result.Status == GattCommunicationStatus.Success)
            {
                return result.Characteristics.First();
            }
            return null;
        }
    }
}
