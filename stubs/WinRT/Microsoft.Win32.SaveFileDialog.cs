// Stand-in for WPF's Microsoft.Win32.SaveFileDialog off Windows. There is no user here to pick a file:
// ShowDialog answers with the file name set beforehand in NextFileName (and clears it), or false, as if
// cancelled, when none is set.
using System.Threading;

namespace Microsoft.Win32
{
    public class SaveFileDialog
    {
        private static string _nextFileName;

        public static string NextFileName
        {
            get => Volatile.Read(ref _nextFileName);
            set => Volatile.Write(ref _nextFileName, value);
        }

        public string Filter { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public bool? ShowDialog()
        {
            var fileName = Interlocked.Exchange(ref _nextFileName, null);
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            FileName = fileName;
            return true;
        }
    }
}
