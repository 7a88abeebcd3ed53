/*
 * Builds the 10-byte frame for the advanced HID key: a six-byte prefix, the first three bytes of
 * the HIDKey, then 0x0D.
 */
using NeuroNodeController.Bluetooth.Models;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendAdvancedHIDKey : WriteCommand
    {
        /// <summary>
        /// Static, because BuildBytes runs as a base-constructor argument, before the instance
        /// exists.
        /// </summary>
        private static readonly byte[] prefix = new byte[] { 0x50, 0x48, 0x49, 0x44, 0x57, 0x55 };

        public SendAdvancedHIDKey(HIDKey hidKey) : base("Send Advanced HID Key (PHIDWU)", BuildBytes(hidKey)) { }

        /// <summary>
        /// A null key leaves bytes 6 to 8 at zero, since new arrays are zero-filled. A non-null key
        /// needs at least three bytes, or indexing throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] BuildBytes(HIDKey hidKey)
        {
            /*
             * PHIDWU + id + \r = 6 + 3 + 1 = 10 bytes
             */

            byte[] bytes = new byte[10];

            bytes[0] = prefix[0];
            bytes[1] = prefix[1];
            bytes[2] = prefix[2];
            bytes[3] = prefix[3];
            bytes[4] = prefix[4];
            bytes[5] = prefix[5];

            if (hidKey != null)
            {
                bytes[6] = hidKey.Bytes[0];
                bytes[7] = hidKey.Bytes[1];
                bytes[8] = hidKey.Bytes[2];
            }

            bytes[9] = 0x0D;

            return bytes;
        }
    }
}
