/*
 * Stores per-user values through the standard .NET application settings. Each property reads and
 * writes the base indexer under a key equal to its own name. When no saved value exists, the
 * attribute's default string is parsed into the property's type. One shared instance is reached
 * through Default, and writes stay in memory until Save is called, which NeuroNodeInfoDao does
 * after each update.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace NeuroNodeController.Data
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so that access to its values is locked, and returns that
        /// same object, which is why the cast back to Settings holds. As a static initializer, this
        /// runs once per process.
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
        /// The indexer key must match the property name exactly. Renaming only one side makes the
        /// lookup throw SettingsPropertyNotFoundException, and renaming both loses any values saved
        /// under the old name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CurrentActiveProfileId
        {
            get
            {
                return (int)this["CurrentActiveProfileId"];
            }
            set
            {
                this["CurrentActiveProfileId"] = value;
            }
        }

        /// <summary>
        /// Also defaults to 0, like CurrentActiveProfileId. The two are separate keys, and nothing
        /// here keeps them in step.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastUsedProfileId
        {
            get
            {
                return (int)this["LastUsedProfileId"];
            }
            set
            {
                this["LastUsedProfileId"] = value;
            }
        }

        /// <summary>
        /// This is the only setting here without a default attribute, so the getter can give null
        /// until a collection is assigned. Check for null before enumerating it.
        /// </summary>
        [UserScopedSetting]
        public StringCollection ProfileCollection
        {
            get
            {
                return (StringCollection)this["ProfileCollection"];
            }
            set
            {
                this["ProfileCollection"] = value;
            }
        }

        /// <summary>
        /// Starts at 1, not 0 like the profile id settings.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int CurrentProfileVersion
        {
            get
            {
                return (int)this["CurrentProfileVersion"];
            }
            set
            {
                this["CurrentProfileVersion"] = value;
            }
        }

        /// <summary>
        /// The string "False" is parsed into false. Every bool setting in this class is declared
        /// the same way.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AccelSwitching
        {
            get
            {
                return (bool)this["AccelSwitching"];
            }
            set
            {
                this["AccelSwitching"] = value;
            }
        }

        /// <summary>
        /// Defaults to 0. The ushort type limits the value to the range 0 to 65535.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ushort AdvancedSwitch
        {
            get
            {
                return (ushort)this["AdvancedSwitch"];
            }
            set
            {
                this["AdvancedSwitch"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AudioSignal
        {
            get
            {
                return (bool)this["AudioSignal"];
            }
            set
            {
                this["AudioSignal"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoBaseline
        {
            get
            {
                return (bool)this["AutoBaseline"];
            }
            set
            {
                this["AutoBaseline"] = value;
            }
        }

        /// <summary>
        /// Stored as AccelDeltaActivity, while NeuroNodeProfile names its flag DeltaActivity.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AccelDeltaActivity
        {
            get
            {
                return (bool)this["AccelDeltaActivity"];
            }
            set
            {
                this["AccelDeltaActivity"] = value;
            }
        }

        /// <summary>
        /// The default of 500 is below DynamicAccelUpperLimit's default of 1500, matching the
        /// static accel pair of 500 and 1500. Nothing here enforces that order when either value is
        /// set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double DynamicAccelThreshold
        {
            get
            {
                return (double)this["DynamicAccelThreshold"];
            }
            set
            {
                this["DynamicAccelThreshold"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1500")]
        public double DynamicAccelUpperLimit
        {
            get
            {
                return (double)this["DynamicAccelUpperLimit"];
            }
            set
            {
                this["DynamicAccelUpperLimit"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DynamicScaling
        {
            get
            {
                return (bool)this["DynamicScaling"];
            }
            set
            {
                this["DynamicScaling"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("20000")]
        public ushort DynamicScalingWindow
        {
            get
            {
                return (ushort)this["DynamicScalingWindow"];
            }
            set
            {
                this["DynamicScalingWindow"] = value;
            }
        }

        /// <summary>
        /// Defaults to 100, which is above DynamicThreshold's 50. StaticSignalOff instead defaults
        /// to 30, below StaticThreshold's 50.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double DynamicSignalOff
        {
            get
            {
                return (double)this["DynamicSignalOff"];
            }
            set
            {
                this["DynamicSignalOff"] = value;
            }
        }

        /// <summary>
        /// Defaults to 50, with an upper limit of 150, the same pair as StaticThreshold and
        /// StaticUpperLimit.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public double DynamicThreshold
        {
            get
            {
                return (double)this["DynamicThreshold"];
            }
            set
            {
                this["DynamicThreshold"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("150")]
        public double DynamicUpperLimit
        {
            get
            {
                return (double)this["DynamicUpperLimit"];
            }
            set
            {
                this["DynamicUpperLimit"] = value;
            }
        }

        /// <summary>
        /// Typed as string, so the default "044" keeps its leading zero, whereas a numeric type
        /// would hold 44. Mode and SecondHIDKey are declared the same way.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("044")]
        public string HIDKey
        {
            get
            {
                return (string)this["HIDKey"];
            }
            set
            {
                this["HIDKey"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public ushort IgnoreRepeat
        {
            get
            {
                return (ushort)this["IgnoreRepeat"];
            }
            set
            {
                this["IgnoreRepeat"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ushort KeypressDelay
        {
            get
            {
                return (ushort)this["KeypressDelay"];
            }
            set
            {
                this["KeypressDelay"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LongPress
        {
            get
            {
                return (bool)this["LongPress"];
            }
            set
            {
                this["LongPress"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("032")]
        public string Mode
        {
            get
            {
                return (string)this["Mode"];
            }
            set
            {
                this["Mode"] = value;
            }
        }

        /// <summary>
        /// Stored as AccelSampleRate and AccelSensitivity, while NeuroNodeProfile and
        /// AccelSwitchSettings call them SampleRate and Sensitivity. Both default to 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public byte AccelSampleRate
        {
            get
            {
                return (byte)this["AccelSampleRate"];
            }
            set
            {
                this["AccelSampleRate"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("040")]
        public string SecondHIDKey
        {
            get
            {
                return (string)this["SecondHIDKey"];
            }
            set
            {
                this["SecondHIDKey"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public byte AccelSensitivity
        {
            get
            {
                return (byte)this["AccelSensitivity"];
            }
            set
            {
                this["AccelSensitivity"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public ushort ShakeToWake
        {
            get
            {
                return (ushort)this["ShakeToWake"];
            }
            set
            {
                this["ShakeToWake"] = value;
            }
        }

        /// <summary>
        /// All three Show flags default to false, so they are all off until one is set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AccelShowX
        {
            get
            {
                return (bool)this["AccelShowX"];
            }
            set
            {
                this["AccelShowX"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AccelShowY
        {
            get
            {
                return (bool)this["AccelShowY"];
            }
            set
            {
                this["AccelShowY"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AccelShowZ
        {
            get
            {
                return (bool)this["AccelShowZ"];
            }
            set
            {
                this["AccelShowZ"] = value;
            }
        }

        /// <summary>
        /// Defaults to 2000, ten times YAxisMax's 200. The two are independent keys.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2000")]
        public double SpatialYAxisMax
        {
            get
            {
                return (double)this["SpatialYAxisMax"];
            }
            set
            {
                this["SpatialYAxisMax"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double StaticAccelSignalOff
        {
            get
            {
                return (double)this["StaticAccelSignalOff"];
            }
            set
            {
                this["StaticAccelSignalOff"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double StaticAccelThreshold
        {
            get
            {
                return (double)this["StaticAccelThreshold"];
            }
            set
            {
                this["StaticAccelThreshold"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1500")]
        public double StaticAccelUpperLimit
        {
            get
            {
                return (double)this["StaticAccelUpperLimit"];
            }
            set
            {
                this["StaticAccelUpperLimit"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public double StaticSignalOff
        {
            get
            {
                return (double)this["StaticSignalOff"];
            }
            set
            {
                this["StaticSignalOff"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public double StaticThreshold
        {
            get
            {
                return (double)this["StaticThreshold"];
            }
            set
            {
                this["StaticThreshold"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("150")]
        public double StaticUpperLimit
        {
            get
            {
                return (double)this["StaticUpperLimit"];
            }
            set
            {
                this["StaticUpperLimit"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SwitchTracing
        {
            get
            {
                return (bool)this["SwitchTracing"];
            }
            set
            {
                this["SwitchTracing"] = value;
            }
        }

        /// <summary>
        /// This is the only bool in this class that defaults to true.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool VisualSignal
        {
            get
            {
                return (bool)this["VisualSignal"];
            }
            set
            {
                this["VisualSignal"] = value;
            }
        }

        /// <summary>
        /// The three scaling bytes default to 1, whereas the other byte settings here default to 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public byte AccelXScaling
        {
            get
            {
                return (byte)this["AccelXScaling"];
            }
            set
            {
                this["AccelXScaling"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public byte AccelYScaling
        {
            get
            {
                return (byte)this["AccelYScaling"];
            }
            set
            {
                this["AccelYScaling"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public byte AccelZScaling
        {
            get
            {
                return (byte)this["AccelZScaling"];
            }
            set
            {
                this["AccelZScaling"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public double YAxisMax
        {
            get
            {
                return (double)this["YAxisMax"];
            }
            set
            {
                this["YAxisMax"] = value;
            }
        }

        /// <summary>
        /// NeuroNodeInfoDao.RetrieveName turns this empty default into null. FirmwareVersion below
        /// works the same way.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NeuroNodeName
        {
            get
            {
                return (string)this["NeuroNodeName"];
            }
            set
            {
                this["NeuroNodeName"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FirmwareVersion
        {
            get
            {
                return (string)this["FirmwareVersion"];
            }
            set
            {
                this["FirmwareVersion"] = value;
            }
        }

        /// <summary>
        /// The string "NaN" is parsed into double.NaN, so an unset battery level reads as NaN. Any
        /// comparison against NaN is false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double BatteryStatus
        {
            get
            {
                return (double)this["BatteryStatus"];
            }
            set
            {
                this["BatteryStatus"] = value;
            }
        }
    }
}
