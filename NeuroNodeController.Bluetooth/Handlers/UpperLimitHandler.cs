/*
 * Processes the reply to READ_UPPER_LIMIT. Parse reads one big-endian 16-bit count from the first
 * two bytes. Handle stores a converted upper limit in the profile, choosing the units by
 * accelerometer switching and the rounding mode by dynamic scaling. It then passes the parsed
 * count to OnUperLimitChanged.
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
    public class UpperLimitHandler : NotificationHandler<UpperLimitSettings>, INotificationHandler
    {
        /// <summary>
        /// Assigned from outside; Handle calls it at once, so it must be set before any
        /// notification is handled.
        /// </summary>
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public UpperLimitHandler() : base(Command.READ_UPPER_LIMIT)
        {
        }

        override public void Handle(UpperLimitSettings settings)
        {
            // The second and third UpdateUpperLimit arguments repeat the two profile checks,
            // accelerometer switching first and dynamic scaling second.
            if (NeuroNodeProfileDao.AccelSwitchingIsEnabled())
            {
                /*
                 * When dynamic scaling is enabled, we need to truncate values so
                 * that we can send valid dynamic scaling settings to
                 * the NeuroNode after this. Otherwise, the NeuroNode will
                 * reject the settings.
                 */

                if (NeuroNodeProfileDao.DynamicScalingIsEnabled())
                {
                    // Truncation never rounds up: 1237 gives 123.7, then 123, then 1230, whereas
                    // the rounding branch below would give 1240.
                    NeuroNodeProfileDao.UpdateUpperLimit(Math.Truncate(settings.UpperLimit / 10d) * 10, true, true);
                }
                else
                {
                    double upperLimit = Math.Round(settings.UpperLimit / 10d) * 10;
                    NeuroNodeProfileDao.UpdateUpperLimit(upperLimit, true, false);
                }
            }
            else
            {
                if (NeuroNodeProfileDao.DynamicScalingIsEnabled())
                {
                    // Microvolt branch: truncate to a whole microvolt when dynamic scaling is on;
                    // otherwise round half to even.
                    NeuroNodeProfileDao.UpdateUpperLimit(Math.Truncate(SignalFeedUtils.ToMicrovolts(settings.UpperLimit, Connection.NeuroNodeInfo)), false, true);
                }
                else
                {
                    double upperLimit = Math.Round(SignalFeedUtils.ToMicrovolts(settings.UpperLimit, Connection.NeuroNodeInfo));
                    NeuroNodeProfileDao.UpdateUpperLimit(upperLimit, false, false);
                }
            }

            // Listeners receive settings.UpperLimit as parsed, not the rounded or converted value
            // stored in the profile.
            Connection.OnUperLimitChanged(settings.UpperLimit);
        }

        /// <summary>
        /// Needs at least two bytes; anything after them is ignored.
        /// </summary>
        override public UpperLimitSettings Parse()
        {
            return new UpperLimitSettings
            {
                UpperLimit = BuildUpperLimit(Bytes.Skip(0).Take(2).ToArray()),
            };
        }

        private double BuildUpperLimit(byte[] bytes)
        {
            return Convert.ToDouble(ByteUtils.BigEndianBytesToUInt16(bytes));
        }
    }
}
