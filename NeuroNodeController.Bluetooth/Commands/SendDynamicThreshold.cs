/*
 * Frames adCounts unchanged after a six-byte prefix; its display label reads Set Dynamic Signal
 * On.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendDynamicThreshold : Send16BitValue
    {
        public SendDynamicThreshold(ushort adCounts) : base(adCounts, "Set Dynamic Signal On (PGNTAD)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x41, 0x44 })
        {
        }
    }
}
