/*
 * Decodes the dynamic scaling window reply as a 16-bit millisecond value and stores it in the
 * profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class DynamicScalingWindowHandler : NotificationHandler<UInt16>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public DynamicScalingWindowHandler() : base(Command.READ_DYNAMIC_SCALING_WINDOW)
        {

        }

        public override void Handle(UInt16 millis)
        {
            NeuroNodeProfileDao.UpdateDynamicScalingWindow(millis);
        }

        public override UInt16 Parse()
        {
            // Big-endian order puts the high byte first, so bytes 0x01 0x2C would give 300.
            return ByteUtils.BigEndianBytesToUInt16(this.Bytes);
        }
    }
}
