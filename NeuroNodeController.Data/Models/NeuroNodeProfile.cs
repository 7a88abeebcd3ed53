/*
 * Carries one full profile of device and display settings as plain properties with no logic. Most
 * members have the same type as a per-user setting in the Data Settings class. Some of them are
 * named there with an Accel prefix that this class drops, for example SampleRate, ShowX and
 * XScaling.
 */
namespace NeuroNodeController.Data.Models
{
    public class NeuroNodeProfile
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A plain int with no checks. The Data settings keep a separate CurrentProfileVersion that
        /// defaults to 1.
        /// </summary>
        public int Version { get; set; }

        public bool AccelSwitching { get; set; }

        /// <summary>
        /// Activity and AverageActivity have no like-named setting in the Data Settings class,
        /// while DeltaActivity matches AccelDeltaActivity there.
        /// </summary>
        public bool Activity { get; set; }

        public bool AverageActivity { get; set; }

        public bool DeltaActivity { get; set; }

        public ushort AdvancedSwitch { get; set; }

        public bool AudioSignal { get; set; }

        public bool AutoBaseline { get; set; }

        public double DynamicAccelThreshold { get; set; }

        public double DynamicAccelUpperLimit { get; set; }

        public bool DynamicScaling { get; set; }

        public ushort DynamicScalingWindow { get; set; }

        public double DynamicSignalOff { get; set; }

        public double DynamicThreshold { get; set; }

        public double DynamicUpperLimit { get; set; }

        /// <summary>
        /// The key fields are kept as strings, so a value like the settings' default "044" keeps
        /// its leading zero.
        /// </summary>
        public string HIDKey { get; set; }

        public ushort IgnoreRepeat { get; set; }

        public ushort KeypressDelay { get; set; }

        public bool LongPress { get; set; }

        public string Mode { get; set; }

        public byte SampleRate { get; set; }

        public string SecondHIDKey { get; set; }

        public byte Sensitivity { get; set; }

        public ushort ShakeToWake { get; set; }

        public bool ShowX { get; set; }

        public bool ShowY { get; set; }

        public bool ShowZ { get; set; }

        public double SpatialYAxisMax { get; set; }

        public double StaticAccelSignalOff { get; set; }

        public double StaticAccelThreshold { get; set; }

        public double StaticAccelUpperLimit { get; set; }

        public double StaticSignalOff { get; set; }

        public double StaticThreshold { get; set; }

        public double StaticUpperLimit { get; set; }

        public bool SwitchTracing { get; set; }

        public bool VisualSignal { get; set; }

        public byte XScaling { get; set; }

        public byte YScaling { get; set; }

        public byte ZScaling { get; set; }

        public double YAxisMax { get; set; }
    }
}
