/*
 * Builds a write frame from a fixed prefix followed by two value bytes and a 0x0D terminator. The
 * setting commands subclass it and supply their own name and prefix, without a terminator.
 */
using NeuroNodeController.Bluetooth.Utils;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class Send16BitValue : WriteCommand
    {
        public Send16BitValue(ushort value, string name, byte[] prefix) : base(name, prefix)
        {
            // Runs after the base constructor has stored the bare prefix as Bytes, then replaces
            // it with the extended frame.
            Bytes = Add16BitValue(Bytes, value);
        }

        /// <summary>
        /// The frame is three bytes longer than the prefix: a 6-byte prefix gives 9 bytes. Indexes
        /// 0 and 1 of UInt16ToBigEndianBytes go into the two slots after the prefix, and 13 is
        /// placed last.
        /// </summary>
        private byte[] Add16BitValue(byte[] bytes, ushort value)
        {
            /*
             * NOTE: Making an educated assumption here that all send16BitValue commands
             * will terminate with 0x0D, which signifies a \r.
             */

            byte[] newBytes = new byte[bytes.Length + 3];

            int length = bytes.Length;

            for (int x = 0; x < length; x++)
            {
                newBytes[x] = bytes[x];
            }

            byte[] bigEndianBytes = ByteUtils.UInt16ToBigEndianBytes(value);

            newBytes[length] = bigEndianBytes[0];
            newBytes[length + 1] = bigEndianBytes[1];
            newBytes[length + 2] = 13;

            return newBytes;
        }
    }
}
