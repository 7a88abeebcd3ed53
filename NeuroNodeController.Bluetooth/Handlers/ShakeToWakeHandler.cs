/*
 * Decodes two four-digit ASCII numbers from the shake-to-wake reply and stores them in the profile
 * as a slider value.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;
using System.Linq;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class ShakeToWakeHandler : NotificationHandler<ShakeToWakeSettings>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public ShakeToWakeHandler() : base(Command.READ_SHAKE_TO_WAKE)
        {

        }

        public override void Handle(ShakeToWakeSettings settings)
        {
            this.NeuroNodeProfileDao.UpdateShakeToWake(settings.ToSlider());
        }

        public override ShakeToWakeSettings Parse()
        {
            byte nul = 0x00;
            byte zero = 0x30;

            // NUL bytes are overwritten in place with ASCII '0' so padded fields parse as digits,
            // e.g. "12" followed by two NULs reads as 1200; the hex logged by Handle() was taken
            // before this change.
            for (int i = 0; i < Bytes.Length; i++)
            {
                if(Bytes[i] == nul)
                {
                    Bytes[i] = zero;
                }
            }

            // Fewer than eight bytes falls back to Low 50 and High 100; any non-digit character in
            // the first eight makes UInt16.Parse throw.
            if (Bytes.Length >= 8)
            {
                return new ShakeToWakeSettings()
                {
                    Low = UInt16.Parse(ByteUtils.ToAscii(Bytes.Skip(0).Take(4).ToArray())),
                    High = UInt16.Parse(ByteUtils.ToAscii(Bytes.Skip(4).Take(4).ToArray()))
                };
            }
            else
            {
                return new ShakeToWakeSettings()
                {
                    Low = 50,
                    High = 100
                };
            }
        }
    }
}
