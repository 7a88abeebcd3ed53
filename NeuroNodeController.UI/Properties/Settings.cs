/*
 * Holds the UI's per-user flags and values, plus one read-only application setting. Each is read
 * and written through the base indexer under a key equal to the property name. Default returns the
 * one shared instance, and values come from the attribute strings until saved ones exist.
 */
using System.Configuration;

namespace NeuroNodeController.UI.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance and returns that same object, which keeps the cast
        /// valid.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Defaults to true, while every other bool in this class defaults to false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CallUpgrade
        {
            get
            {
                return (bool)this["CallUpgrade"];
            }
            set
            {
                this["CallUpgrade"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LicenseAccepted
        {
            get
            {
                return (bool)this["LicenseAccepted"];
            }
            set
            {
                this["LicenseAccepted"] = value;
            }
        }

        /// <summary>
        /// The key string uses the same spelling as the property. Changing either one alone makes
        /// the lookup throw SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutocalibationEnabled
        {
            get
            {
                return (bool)this["AutocalibationEnabled"];
            }
            set
            {
                this["AutocalibationEnabled"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AdvancedSwitchingEnabled
        {
            get
            {
                return (bool)this["AdvancedSwitchingEnabled"];
            }
            set
            {
                this["AdvancedSwitchingEnabled"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MultipleControllersEnabled
        {
            get
            {
                return (bool)this["MultipleControllersEnabled"];
            }
            set
            {
                this["MultipleControllersEnabled"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UpdateAvailable
        {
            get
            {
                return (bool)this["UpdateAvailable"];
            }
            set
            {
                this["UpdateAvailable"] = value;
            }
        }

        /// <summary>
        /// App.OnStartup passes this value to CultureInfo, so it must be a valid culture name, such
        /// as the default en-US.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public string Culture
        {
            get
            {
                return (string)this["Culture"];
            }
            set
            {
                this["Culture"] = value;
            }
        }

        /// <summary>
        /// Kept as a string with the default "None". Nothing in this class parses or checks it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public string LogLevel
        {
            get
            {
                return (string)this["LogLevel"];
            }
            set
            {
                this["LogLevel"] = value;
            }
        }

        /// <summary>
        /// This and the next two settings are doubles defaulting to 4, 2 and 3. They are stored as
        /// given, with no check on how they relate to each other.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public double CalculatedYAxisMax
        {
            get
            {
                return (double)this["CalculatedYAxisMax"];
            }
            set
            {
                this["CalculatedYAxisMax"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double CalculatedYAxisMaxNoUpperLimit
        {
            get
            {
                return (double)this["CalculatedYAxisMaxNoUpperLimit"];
            }
            set
            {
                this["CalculatedYAxisMaxNoUpperLimit"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public double CalculatedUpperLimit
        {
            get
            {
                return (double)this["CalculatedUpperLimit"];
            }
            set
            {
                this["CalculatedUpperLimit"] = value;
            }
        }

        /// <summary>
        /// Application-scoped, so it has only a getter: such settings are read-only at runtime, and
        /// Save leaves them unchanged. Because it is a string, leading zeros are kept.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("2006")]
        public string CommandsPin
        {
            get
            {
                return (string)this["CommandsPin"];
            }
        }
    }
}
