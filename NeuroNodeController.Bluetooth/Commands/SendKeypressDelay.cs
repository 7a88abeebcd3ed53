/*
 * Frames millis unchanged after a six-byte prefix, giving a 9-byte frame through Send16BitValue.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendKeypressDelay : Send16BitValue
    {
        public SendKeypressDelay(ushort millis) : base(millis, "Set Keypress Delay (PSLPFW)", new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x46, 0x57 })
        {
        }
    }
}
