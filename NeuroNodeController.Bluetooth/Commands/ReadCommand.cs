/*
 * Marks a command as a read request that always writes with WriteWithResponse, so only the name
 * and bytes vary.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class ReadCommand : Command
    {
        public ReadCommand(string name, byte[] bytes) : base(name, bytes, GattWriteOption.WriteWithResponse)
        {
        }
    }

}
