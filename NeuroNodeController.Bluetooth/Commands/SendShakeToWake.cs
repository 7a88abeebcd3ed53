using NeuroNodeController.Bluetooth.Utils;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendShakeToWake : WriteCommand
    {
        public SendShakeToWake(ushort value1, ushort value2) : base("Send ShakeToWake (PGNAW)", BuildBytes(value1, value2))
        {
        }

        private static byte[] BuildBytes(ushort input1, ushort input2)
        {
            string paddedInput1 = input1.ToString().PadLeft(4,'0');
            string paddedInput2 = input2.ToString().PadLeft(4, '0');

            return StringUtils.ToBytes("PGNAW" + paddedInput1 + paddedInput2 + "\r");
        }
    }
}
