/*
 * Decodes the ignore-repeat reply as a 16-bit millisecond count and saves it in the profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class IgnoreRepeatHandler : NotificationHandler<UInt16>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public IgnoreRepeatHandler() : base(Command.READ_IGNORE_REPEAT)
        {

        }

        public override void Handle(UInt16 millis)
        {
            NeuroNodeProfileDao.UpdateIgnoreRepeat(millis);
        }

        public override UInt16 Parse()
        {
            // Decoded big-endian by ByteUtils, so bytes 0x00 0xFA would give 250.
            return ByteUtils.BigEndianBytesToUInt16(this.Bytes);
        }
    }
}
