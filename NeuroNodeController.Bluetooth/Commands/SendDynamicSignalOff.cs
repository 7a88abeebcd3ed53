/*
 * Sends a signal-off percentage, which the base converts to tenths (40 becomes 400) before
 * framing.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendDynamicSignalOff : SendDynamicAmplitudeSetting
    {
        public SendDynamicSignalOff(double percent) : base(percent, "Set Dynamic Signal Off (PGNTSOD)", new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x53, 0x4F, 0x44 })
        {
        }
    }
}
