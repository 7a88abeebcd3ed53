/*
 * Builds a frame of a fixed prefix, one sensitivity byte taken as given (any value from 0 to 255),
 * and 0x0D.
 */
namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendAccelerometerSensitivity : WriteCommand
    {
        public SendAccelerometerSensitivity(byte sensitivity) : base(
            "Set Accelerometer Sensitivity (PGNAGS)",
            new byte[] { 0x50,0x47,0x4E,0x41,0x47,0x53, sensitivity, 0x0D })
        {
        }
    }
}
