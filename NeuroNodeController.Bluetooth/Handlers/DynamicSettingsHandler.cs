/*
 * Decodes the dynamic settings reply into a threshold and a signal-off value and stores both in
 * the profile; how the threshold is stored depends on the profile's accelerometer switching flag
 * at handling time.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;
using System.Linq;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class DynamicSettingsHandler : NotificationHandler<SignalFeedSettings>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public DynamicSettingsHandler() : base(Command.READ_DYNAMIC_SETTINGS)
        {

        }

        public override void Handle(SignalFeedSettings settings)
        {

            // With accelerometer switching on, the raw threshold is rounded down to a multiple of
            // ten, e.g. 1237 becomes 1230; otherwise it is converted to microvolts using the
            // connection's device info and truncated.
            if (NeuroNodeProfileDao.AccelSwitchingIsEnabled())
            {
                NeuroNodeProfileDao.UpdateDynamicAccelThreshold(Math.Truncate(settings.Threshold / 10d) * 10d);
            }
            else
            {
                NeuroNodeProfileDao.UpdateDynamicThreshold(Math.Truncate(SignalFeedUtils.ToMicrovolts(settings.Threshold, Connection.NeuroNodeInfo)));
            }

            NeuroNodeProfileDao.UpdateDynamicSignalOff(settings.SignalOff);
        }

        public override SignalFeedSettings Parse()
        {
            string hex = ByteUtils.ToHex(this.Bytes);

            return new SignalFeedSettings()
            {
                Threshold = BuildThreshold(this.Bytes.Skip(0).Take(2).ToArray()),
                SignalOff = BuildSignalOff(hex),
            };
        }

        private double BuildThreshold(byte[] bytes)
        {
            return Convert.ToDouble(ByteUtils.BigEndianBytesToUInt16(bytes));
        }

        private double BuildSignalOff(string hex)
        {
            // Takes four hex characters starting at offset 8 of the hex string and converts them
            // to a percentage.
            return SignalFeedUtils.ToPercent(hex.Substring(8, 4));
        }
    }
}
