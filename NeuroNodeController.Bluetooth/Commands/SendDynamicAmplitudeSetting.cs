/*
 * Turns a percentage into tenths before framing it as a 16-bit value; for example, 12.5 becomes
 * 125.
 */
using System;

namespace NeuroNodeController.Bluetooth.Commands
{
    public class SendDynamicAmplitudeSetting : Send16BitValue
    {
        public SendDynamicAmplitudeSetting(double percent, string name, byte[] prefix) : base(FromPercent(percent), name, prefix)
        {
        }

        /// <summary>
        /// Convert.ToUInt16 rounds half to even and throws OverflowException below 0 or above
        /// 65535.
        /// </summary>
        private static ushort FromPercent(double percent)
        {
            return Convert.ToUInt16(percent * 10d);
        }
    }
}
