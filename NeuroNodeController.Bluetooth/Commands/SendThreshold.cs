/*
 * Frames adCounts unchanged after a five-byte prefix, giving an 8-byte frame.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendThreshold : Send16BitValue
    {
        public SendThreshold(ushort adCounts) : base(adCounts, "Set Static Threshold (PGNTA)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x41 })
        {
        }
    }
}
