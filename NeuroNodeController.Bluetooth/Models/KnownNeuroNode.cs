/*
 * Records a device's identifier and name, with flags for whether it is paired or connected and
 * whether pairing or connecting failed.
 */
using Windows.Devices.Bluetooth;

namespace NeuroNodeController.Bluetooth.Models
{
    public class KnownNeuroNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsPaired { get; set; }
        public bool IsConnected { get; set; }
        public bool PairingFailed { get; set; }
        public bool ConnectFailed { get; set; }
    }
}
