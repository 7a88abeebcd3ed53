/*
 * Builds the 9-byte frame for the basic HID key: a five-byte prefix, the first three bytes of the
 * HIDKey, then 0x0D. A null key leaves those three bytes zero.
 */
using NeuroNodeController.Bluetooth.Models;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendHIDKey : WriteCommand
    {
        private static readonly byte[] prefix = new byte[] { 0x50, 0x48, 0x49, 0x44, 0x57 };

        public SendHIDKey(HIDKey hidKey) : base("Send HID Key (PHIDW)", BuildBytes(hidKey)) { }

        /// <summary>
        /// Static because it runs as the base-constructor argument, before the instance exists.
        /// </summary>
        private static byte[] BuildBytes(HIDKey hidKey)
        {
            /*
             * PHIDW + id + \r = 5 + 3 + 1 = 9 bytes
             */

            byte[] bytes = new byte[9];

            bytes[0] = prefix[0];
            bytes[1] = prefix[1];
            bytes[2] = prefix[2];
            bytes[3] = prefix[3];
            bytes[4] = prefix[4];

            if (hidKey != null)
            {
                bytes[5] = hidKey.Bytes[0];
                bytes[6] = hidKey.Bytes[1];
                bytes[7] = hidKey.Bytes[2];
            }

            bytes[8] = 0x0D;

            return bytes;
        }
    }
}
