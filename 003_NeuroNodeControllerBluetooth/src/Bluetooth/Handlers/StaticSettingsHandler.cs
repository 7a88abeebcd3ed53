using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;
using System.Linq;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class StaticSettingsHandler : NotificationHandler<SignalFeedSettings>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public StaticSettingsHandler() : base(Command.READ_STATIC_SETTINGS)
        {

        }

        public override void Handle(SignalFeedSettings settings)
        {
            NeuroNodeProfileDao.UpdateStaticThreshold(SignalFeedUtils.ToMicrovolts(settings.Threshold, Connection.NeuroNodeInfo));
            NeuroNodeProfileDao.UpdateStaticSignalOff(settings.SignalOff);
        }

        public override SignalFeedSettings Parse()
        {
            string hex = ByteUtils.ToHex(Bytes);

            return new SignalFeedSettings()
            {
                Threshold = BuildThreshold(Bytes.Skip(0).Take(2).ToArray()),
                SignalOff = BuildSignalOff(hex),
            };
        }

        private UInt16 BuildThreshold(byte[] bytes)
        {
            return ByteUtils.BigEndianBytesToUInt16(bytes);
        }

        private double BuildSignalOff(string hex)
        {
#pragma warning disable CA1305 // Specify IFormatProvider
            return int.Parse(hex.Substring(2, 4), System.Globalization.NumberStyles.HexNumber) / 100d;
#pragma warning restore CA1305 // Specify IFormatProvider
        }
    }
}
