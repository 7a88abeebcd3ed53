/*
 * Frames upperLimit unchanged after a six-byte prefix, giving a 9-byte frame.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendUpperLimit : Send16BitValue
    {
        public SendUpperLimit(ushort upperLimit) : base(upperLimit, "Send Upper Limit (PGNTAU)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x41, 0x55 })
        {
        }
    }
}
