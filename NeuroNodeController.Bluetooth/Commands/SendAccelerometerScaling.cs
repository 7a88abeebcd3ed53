/*
 * Builds a fixed-prefix frame that carries the three bytes x, y and z unchanged and in that order,
 * then 0x0D.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendAccelerometerScaling : WriteCommand
    {
        public SendAccelerometerScaling(byte x, byte y, byte z) : base(
            "Set Accelerometer Scaling (PGNASFW)",
            new byte[] { 0x50, 0x47, 0x4E, 0x41, 0x53, 0x46, 0x57, x, y, z, 0x0D })
        {
        }
    }
}
