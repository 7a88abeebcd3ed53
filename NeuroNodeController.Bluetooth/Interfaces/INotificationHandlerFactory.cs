/*
 * Creates one concrete handler per kind of device reply, with names mirroring the read commands in
 * Command plus SignalFeedHandler, and takes handlers back through Release. Each Create method
 * returns the concrete type, so the caller can reach members that only that type has. For example,
 * StaticSettingsHandler and UpperLimitHandler expose a NeuroNodeProfileDao property, which must be
 * set before Handle runs.
 */
using NeuroNodeController.Bluetooth.Handlers;

namespace NeuroNodeController.Bluetooth.Interfaces
{
    public interface INotificationHandlerFactory
    {
        public BatteryStatusHandler CreateBatteryStatusHandler();
        public FirmwareVersionHandler CreateFirmwareVersionHandler();
        public SerialNumberHandler CreateSerialNumberHandler();
        public SignalFeedHandler CreateSignalFeedHandler();
        public StaticSettingsHandler CreateStaticSettingsHandler();
        public DynamicSettingsHandler CreateDynamicSettingsHandler();
        public DynamicScalingHandler CreateDynamicScalingHandler();
        public DynamicScalingWindowHandler CreateDynamicScalingWindowHandler();
        public AutoBaselineHandler CreateAutoBaselineHandler();
        public LongPressHandler CreateLongPressHandler();
        public IgnoreRepeatHandler CreateIgnoreRepeatHandler();
        public KeypressDelayHandler CreateKeypressDelayHandler();
        public HIDKeyHandler CreateHIDKeyHandler();
        public AccelSwitchSettingsHandler CreateAccelerometerSwitchSettingsHandler();
        public AccelScalingHandler CreateAccelScalingHandler();
        public ModeHandler CreateModeHandler();
        public ShakeToWakeHandler CreateShakeToWakeHandler();
        public UpperLimitHandler CreateUpperLimitHandler();
        public AdvancedHIDKeyHandler CreateAdvancedHIDKeyHandler();

        /// <summary>
        /// Counterpart to the Create methods: it accepts any INotificationHandler, so handlers from
        /// every Create method go back through this one method.
        /// </summary>
        public void Release(INotificationHandler handler);
    }
}
