/*
 * Unlike the binary 16-bit commands, this sends both values as decimal text zero-padded to four
 * digits: low 50 and high 300 give PGNAW00500300 followed by a carriage return.
 */
using NeuroNodeController.Bluetooth.Utils;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendShakeToWake : WriteCommand
    {
        public SendShakeToWake(ushort low, ushort high) : base("Send ShakeToWake (PGNAW)", BuildBytes(low, high))
        {
        }

        private static byte[] BuildBytes(ushort low, ushort high)
        {
            // PadLeft never truncates, so a value above 9999 keeps all five digits and lengthens
            // the frame.
            string paddedLow = low.ToString().PadLeft(4,'0');
            string paddedHigh = high.ToString().PadLeft(4, '0');

            return StringUtils.ToBytes("PGNAW" + paddedLow + paddedHigh + "\r");
        }
    }
}
