/*
 * Names the removed device by Id only; no DeviceInformation is kept.
 */
namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class DeviceRemovedEventArgs
    {
        public string Id { get; set; }
    }
}
