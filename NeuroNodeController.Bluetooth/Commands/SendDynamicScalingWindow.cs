/*
 * Frames millis unchanged after a six-byte prefix, giving a 9-byte frame through Send16BitValue.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendDynamicScalingWindow : Send16BitValue
    {
        public SendDynamicScalingWindow(ushort millis) : base(millis, "Set Dynamic Scaling Window (PGNTWD)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x57, 0x44 })
        {
        }
    }
}
