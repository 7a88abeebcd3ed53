/*
 * Marks a command as a plain write that always uses WriteWithoutResponse. Each Send* class here
 * and most table entries in Command derive from it.
 */
using NeuroNodeController.Bluetooth.Utils;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using static NeuroNodeController.Bluetooth.Utils.StringUtils;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class WriteCommand : Command
    {
        public WriteCommand(string name, byte[] bytes) : base(name, bytes, GattWriteOption.WriteWithoutResponse)
        {
        }
    }
}
