/*
 * Looks up localized text by key, for the current UI culture or a given one, returning the key
 * itself when none is found.
 */
using System.Globalization;

namespace NeuroNodeController.Localization.Extensions
{
    public static class ResourceProvider
    {
        public static string Get(string key)
        {
            return Get(key, CultureInfo.CurrentUICulture);
        }

        public static string Get(string key, CultureInfo culture)
        {
            var text = Resources.ResourceManager.GetString(key, culture);
            return string.IsNullOrEmpty(text) ? key : text;
        }
    }
}
