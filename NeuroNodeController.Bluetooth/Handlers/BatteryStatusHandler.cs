/*
 * Parses the battery status text reply into a number, and when one is found saves it and notifies
 * the connection.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;
using System.Globalization;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class BatteryStatusHandler : NotificationHandler<double?>, INotificationHandler
    {
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }

        public BatteryStatusHandler() : base(Command.READ_BATTERY_STATUS)
        {

        }

        public override void Handle(double? status)
        {
            // A reply without '=' parses to null and is dropped here without any update.
            if (status.HasValue)
            {
                NeuroNodeInfoDao.UpdateBatteryStatus(status.Value);
                Connection.OnBatteryStatusChanged((double)status);
            }
        }

        public override double? Parse()
        {
            return Parse(Bytes.ToAscii());
        }

        /// <summary>
        /// Takes the text after the first '=', drops carriage returns and surrounding whitespace,
        /// and parses with the invariant culture, so "x=3.95\r" gives 3.95; non-numeric text throws
        /// FormatException.
        /// </summary>
        public double? Parse(string ascii)
        {
            var c = ascii.Split('=');

            if (c.Length > 1)
            {
                return Convert.ToDouble(c[1].Replace("\r", "").Trim(), CultureInfo.InvariantCulture);
            }
            else
            {
                return null;
            }
        }
    }
}
