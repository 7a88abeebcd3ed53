/*
 * Frames millis unchanged after a four-byte prefix, giving a 7-byte frame.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendIgnoreRepeat : Send16BitValue
    {
        public SendIgnoreRepeat(ushort millis) : base(millis, "Set Ignore Repeat (PSDB)", new byte[] { 0x50, 0x53, 0x44, 0x42 })
        {
        }
    }
}
