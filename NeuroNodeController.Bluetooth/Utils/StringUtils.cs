using System.Linq;
using System.Text;

namespace NeuroNodeController.Bluetooth.Utils
{
    public class StringUtils
    {
        public static byte[] ToBytes(string ascii)
        {
            // Characters outside ASCII become '?'.
            return Encoding.ASCII.GetBytes(ascii);
        }

        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s) || s.Length == 0;
        }

        public static bool NotNullOrEmpty(string s)
        {
            return !IsNullOrEmpty(s);
        }

        /// <summary>
        ///     Use this method to extract printable ascii characters from a string
        ///     This is useful when Bluetooth devices send unwanted leftover data
        /// </summary>
        /// <param name="s">the string you want toextract printable characters from</param>
        /// <returns>A string containing only the printable ascii characters from s</returns>
        public static string Printable(string s)
        {
            // Keeps only codes 32 to 126, space through '~'. Tabs, newlines and non-ASCII letters
            // are dropped. A null s throws.
            return new string(s.Where(c => c > 31 && c < 127).ToArray());
        }
    }
}
