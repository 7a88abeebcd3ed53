/*
 * Turns one notification payload into a SignalFeed. Parse reads the handler's Bytes at fixed even
 * offsets through two small helpers and stamps the result with the local time. Handle passes a
 * finished SignalFeed on to the connection.
 */
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using System;
using System.Linq;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class SignalFeedHandler : NotificationHandler<SignalFeed>, INotificationHandler
    {
        public SignalFeedHandler() : base()
        {
            logVerbose = true;
        }

        public override void Handle(SignalFeed signalFeed)
        {
            Connection.OnSignalFeedChanged(signalFeed);
        }

        /// <summary>
        /// Bytes must hold at least 20 bytes, because the last field starts at offset 18. Offsets 0
        /// and 1 are never read. For example, bytes 01 2C at offset 2 give an Amplitude of 300.
        /// </summary>
        public override SignalFeed Parse()
        {
            // 80 80, then nine big-endian 16-bit values
            return new SignalFeed()
            {
                Timestamp = DateTime.Now,
                Hex = this.Bytes.ToHex(),
                Amplitude = BuildValue(2),
                Threshold = BuildValue(4),
                AccelXCoord = BuildSignedValue(6),
                AccelYCoord = BuildSignedValue(8),
                AccelZCoord = BuildSignedValue(10),
                SignalOff = BuildValue(12),
                AccelActivity = BuildValue(14),
                AccelAverage = BuildValue(16),
                AccelDelta = BuildValue(18),
            };
        }

        private double BuildValue(int offset)
        {
            // Skip and Take copy the two bytes at the offset into a new array, so the stored Bytes
            // are left as they are. The unsigned result is widened to double.
            return Convert.ToDouble(ByteUtils.BigEndianBytesToUInt16(this.Bytes.Skip(offset).Take(2).ToArray()));
        }

        private double BuildSignedValue(int offset)
        {
            return ByteUtils.ToSignedShort(this.Bytes.Skip(offset).Take(2).ToArray());
        }
    }
}
