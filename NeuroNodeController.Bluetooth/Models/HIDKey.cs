/*
 * Describes a keyboard key by name and code, and also keeps the code as three ASCII decimal
 * digits, the form used to look keys up.
 */
using NeuroNodeController.Localization.Extensions;
using System.Collections.Generic;

namespace NeuroNodeController.Bluetooth.Models
{
    public class HIDKey
    {
        public string Name { get; set; }
        public byte Code { get; set; }
        public string LocalizedName { get => ResourceProvider.Get(Name); }
        public byte[] Bytes { get; set; }
        public string Ascii { get; set; }
        public HIDKey(string name, byte code)
        {
            Name = name;
            Code = code;
            // Pads the code to three digits, so code 44 becomes "044" and Bytes holds the
            // characters '0', '4', '4'. Any byte value up to 255 fits.
            Ascii = Code.ToString("D3");
            Bytes = new List<byte> { (byte)Ascii[0], (byte)Ascii[1], (byte)Ascii[2] }.ToArray();
        }
    }
}
