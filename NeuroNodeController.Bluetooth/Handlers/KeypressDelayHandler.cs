/*
 * Decodes the keypress delay reply as a 16-bit millisecond count and saves it in the profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class KeypressDelayHandler : NotificationHandler<UInt16>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public KeypressDelayHandler() : base(Command.READ_KEYPRESS_DELAY)
        {

        }

        public override void Handle(UInt16 millis)
        {
            NeuroNodeProfileDao.UpdateKeypressDelay(millis);
        }

        public override UInt16 Parse()
        {
            // Decoded big-endian by ByteUtils, so bytes 0x03 0xE8 would give 1000.
            return ByteUtils.BigEndianBytesToUInt16(this.Bytes);
        }
    }
}
