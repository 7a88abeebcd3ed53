/*
 * Carries only the Id of the updated device, nothing about what changed.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class DeviceUpdatedEventArgs
    {
        public string Id { get; set; }
    }
}
