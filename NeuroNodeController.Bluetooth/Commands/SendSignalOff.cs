/*
 * Frames adCounts unchanged after a six-byte prefix, followed by two value bytes and 0x0D.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendSignalOff : Send16BitValue
    {
        public SendSignalOff(ushort adCounts) : base(adCounts, "Set Static Signal Off (PGNTSO)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x53, 0x4F })
        {
        }
    }
}
