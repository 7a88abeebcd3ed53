/*
 * Lists the keys a node can be told to send and finds one by its three-digit code text. Lookups
 * compare against each key's Ascii form, so a stored setting such as "044" maps back to the space
 * key.
 */
using System.Collections.Generic;
using NeuroNodeController.Bluetooth.Models;

namespace NeuroNodeController.Bluetooth.Utils
{
    public class HIDKeyUtils
    {
        /// <summary>
        /// Each code appears once, so FromAscii finds at most one match. Codes are written in
        /// decimal or hex; for example, F1 is 0x3A, which is 58 and is stored as "058".
        /// </summary>
        public static readonly List<HIDKey> HID_KEYS = new List<HIDKey>{
            new HIDKey("KeycodeSpace", 44),
            new HIDKey("KeycodeEnter", 40),
            new HIDKey("Keycode1", 30),
            new HIDKey("Keycode2", 31),
            new HIDKey("KeycodeNumpad5", 93),
            new HIDKey("KeycodeLeftCtrl", 224),
            new HIDKey("KeycodeLeftShift", 225),
            new HIDKey("KeycodeLeftAlt", 226),
            new HIDKey("KeycodeRightCtrl", 228),
            new HIDKey("KeycodeRightShift", 229),
            new HIDKey("KeycodeRightAlt", 230),
            new HIDKey("KeycodeF1", 0x3A),
            new HIDKey("KeycodeF2", 0x3B),
            new HIDKey("KeycodeF3", 0x3C),
            new HIDKey("KeycodeF4", 0x3D),
            new HIDKey("KeycodeF5", 0x3E),
            new HIDKey("KeycodeF6", 0x3F),
            new HIDKey("KeycodeF7", 0x40),
            new HIDKey("KeycodeF8", 0x41),
            new HIDKey("KeycodeF9", 0x42),
            new HIDKey("KeycodeF10", 0x43),
            new HIDKey("KeycodeF11", 0x44),
            new HIDKey("KeycodeF12", 0x45),
            new HIDKey("KeycodeF13", 0x68),
            new HIDKey("KeycodeF14", 0x69),
            new HIDKey("KeycodeF15", 0x6A),
            new HIDKey("KeycodeF16", 0x6B),
            new HIDKey("KeycodeF17", 0x6C),
            new HIDKey("KeycodeF18", 0x6D),
            new HIDKey("KeycodeF19", 0x6E),
            new HIDKey("KeycodeF20", 0x6F),
            new HIDKey("KeycodeF21", 0x70),
            new HIDKey("KeycodeF22", 0x71),
            new HIDKey("KeycodeF23", 0x72),
            new HIDKey("KeycodeF24", 0x73),
        };

        /// <summary>
        /// Performs a linear search using exact, case-sensitive string equality. Null, an unpadded
        /// code, or any code not listed returns null.
        /// </summary>
        public static HIDKey FromAscii(string ascii)
        {
            foreach (var hidKey in HID_KEYS)
            {
                if (hidKey.Ascii == ascii)
                {
                    return hidKey;
                }
            }
            return null;
        }
    }
}
