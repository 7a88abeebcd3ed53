/*
 * Processes the device's reply to READ_STATIC_SETTINGS. Parse reads threshold and signal-off as
 * big-endian 16-bit counts from the notification bytes. Handle stores them in the profile through
 * NeuroNodeProfileDao and reports them through the connection's OnStaticSettingsChanged. The units
 * used depend on whether the profile has accelerometer switching enabled.
 */
using System;
using System.Linq;

using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class StaticSettingsHandler : NotificationHandler<SignalFeedSettings>, INotificationHandler
    {
        /// <summary>
        /// Assigned from outside after construction; Handle dereferences it, so it must be set
        /// before any notification is handled.
        /// </summary>
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public StaticSettingsHandler() : base(Command.READ_STATIC_SETTINGS)
        {
        }

        /// <summary>
        /// In the accelerometer branch, the profile keeps the rounded raw counts, while listeners
        /// receive them converted by SignalFeedUtils.ToGs.
        /// </summary>
        override public void Handle(SignalFeedSettings settings)
        {
            if (NeuroNodeProfileDao.AccelSwitchingIsEnabled())
            {
                /*
                 * Round to the nearest 10 to account for noise
                 */

                double threshold = Math.Round(settings.Threshold / 10d) * 10;
                // Same rounding as the threshold. Math.Round rounds half to even by default: 1234
                // gives 123.4, so 1230; 1235 gives 123.5, so 1240; 1245 gives 124.5, so also 1240.
                double signalOff = Math.Round(settings.SignalOff / 10d) * 10;

                NeuroNodeProfileDao.UpdateStaticAccelSettings(threshold, signalOff);
                Connection.OnStaticSettingsChanged(SignalFeedUtils.ToGs(threshold), SignalFeedUtils.ToGs(signalOff));
            }
            else
            {
                // Without accelerometer switching, both counts are converted to microvolts using
                // the connection's NeuroNodeInfo and rounded to whole numbers. The profile and
                // listeners get the same values.
                double threshold = Math.Round(SignalFeedUtils.ToMicrovolts(settings.Threshold, Connection.NeuroNodeInfo));
                double signalOff = Math.Round(SignalFeedUtils.ToMicrovolts(settings.SignalOff, Connection.NeuroNodeInfo));

                NeuroNodeProfileDao.UpdateStaticSettings(threshold, signalOff);
                Connection.OnStaticSettingsChanged(threshold, signalOff);
            }
        }

        /// <summary>
        /// Bytes 2 and 3 are skipped: threshold comes from bytes 0–1 and signal-off from bytes 4–5,
        /// so the reply needs at least six bytes.
        /// </summary>
        override public SignalFeedSettings Parse()
        {
            return new SignalFeedSettings
            {
                Threshold = BuildThreshold(Bytes.Skip(0).Take(2).ToArray()),
                SignalOff = BuildSignalOff(Bytes.Skip(4).Take(2).ToArray()),
            };
        }

        private double BuildThreshold(byte[] bytes)
        {
            return Convert.ToDouble(ByteUtils.BigEndianBytesToUInt16(bytes));
        }

        private double BuildSignalOff(byte[] bytes)
        {
            return Convert.ToDouble(ByteUtils.BigEndianBytesToUInt16(bytes));
        }
    }
}
