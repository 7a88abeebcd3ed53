// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary: holds the application's current culture, makes it the
// culture of the application's threads (so that resource look-ups follow it) and tells listeners when it changes.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        private CultureInfo _culture;

        private LocalizeDictionary()
        {
            _culture = CultureInfo.CurrentUICulture;
            MergedAvailableCultures = new ObservableCollection<CultureInfo> { new CultureInfo("en-US") };
        }

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event PropertyChangedEventHandler PropertyChanged;

        // The cultures the application has resources for; it adds any others it ships.
        public ObservableCollection<CultureInfo> MergedAvailableCultures { get; }

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                if (Equals(_culture, value))
                {
                    return;
                }

                _culture = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureInfo.CurrentCulture = value;
                CultureInfo.CurrentUICulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }
    }
}
