/*
 * Static helpers that convert WinRT buffers to byte arrays and bytes to hex, ASCII or 16-bit
 * big-endian integers and back.
 */
using System;
using System.Text;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace NeuroNodeController.Bluetooth.Utils
{
    public static class ByteUtils
    {
        public static byte[] ToBytes(IBuffer buffer)
        {
            CryptographicBuffer.CopyToByteArray(buffer, out byte[] bytes);
            return bytes;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, for example {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ToHex(this byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                hex.AppendFormat("{0:X2}", b);
            }
            return hex.ToString();
        }

        public static string ToAscii(this byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Reverses the caller's array in place on little-endian machines, so the input comes back
        /// reordered. For example {0x01, 0x02} gives 0x0102 = 258. With more than two bytes the
        /// whole array is reversed, so the value comes from the last two.
        /// </summary>
        public static UInt16 BigEndianBytesToUInt16(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToUInt16(bytes, 0);
        }

        public static byte[] UInt16ToBigEndianBytes(UInt16 uInt16)
        {
            var bytes = BitConverter.GetBytes(uInt16);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);

            }
            return bytes;
        }

        /// <summary>
        /// Reinterprets the unsigned value as two's complement, for example {0xFF, 0xFE} gives
        /// 0xFFFE, then -2.
        /// </summary>
        public static double ToSignedShort(byte[] bytes)
        {
            return (Int16)BigEndianBytesToUInt16(bytes);
        }
    }
}
