/*
 * Hands over the connected device together with its write and notify GATT characteristics, so a
 * receiver gets all three from one object.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class ConnectionAttemptSuccessEventArgs
    {
        public BluetoothLEDevice NeuroNode { get; set; }
        public GattCharacteristic WriteCharacteristic { get; set; }
        public GattCharacteristic NotifyCharacteristic { get; set; }
    }
}
