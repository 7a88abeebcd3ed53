/*
 * Copies Id, Name and pairing state out of a DeviceInformation at construction, so later changes
 * to that object are not reflected. The constructor dereferences info, so info must not be null.
 */
using Windows.Devices.Enumeration;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class DeviceAddedEventArgs
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsPaired { get; set; }

        public DeviceAddedEventArgs(DeviceInformation info)
        {
            Id = info.Id;
            Name = info.Name;
            IsPaired = info.Pairing.IsPaired;
        }
    }
}
