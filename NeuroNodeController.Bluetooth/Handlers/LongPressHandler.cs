/*
 * Reads the long-press setting from the reply and stores it in the profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class LongPressHandler : NotificationHandler<UInt16>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public LongPressHandler() : base(Command.READ_LONG_PRESS)
        {

        }

        public override void Handle(UInt16 longPress)
        {
            NeuroNodeProfileDao.UpdateLongPress(longPress);
        }

        public override UInt16 Parse()
        {
            // A null or one-byte reply yields 0 instead of throwing.
            if(Bytes == null || Bytes.Length < 2)
            {
                return 0;
            }

            // Only byte 1 matters; the values 1, 3 and 4 pass through as is and every other value,
            // including 2, maps to 0.
            switch (Bytes[1])
            {
                case 0x01:
                    return 1;
                case 0x03:
                    return 3;
                case 0x04:
                    return 4;
                default:
                    return 0;
            }
        }
    }
}
