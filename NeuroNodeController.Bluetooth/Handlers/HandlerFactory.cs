/*
 * Picks and wires up the handler for an incoming notification. A 20-byte frame starting with two
 * 0x80 bytes goes to the signal feed handler; anything else is matched against the read command
 * currently pending. The chosen handler is created through the injected factory, given the DAOs it
 * needs and the connection, and then gets the raw bytes, so it is ready for its parameterless
 * Handle call. Failures of any kind end in a logged error and a null result.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Data.Interfaces;
using Serilog;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class HandlerFactory : IHandlerFactory
    {
        private readonly INeuroNodeInfoDao NeuroNodeInfoDao;
        private readonly INeuroNodeProfileDao NeuroNodeProfileDao;

        public INeuroNodeConnection Connection;

        /// <summary>
        /// Used by BuildHandler to create each handler; replacing it changes how every handler
        /// instance is made.
        /// </summary>
        public INotificationHandlerFactory Factory { get; set; }

        /// <summary>
        /// The two DAOs are kept for the lifetime of the factory and shared by every handler it
        /// builds; only the connection varies per call.
        /// </summary>
        public HandlerFactory(INotificationHandlerFactory factory, INeuroNodeInfoDao neuroNodeInfoDao, INeuroNodeProfileDao neuroNodeProfileDao)
        {
            this.Factory = factory;
            this.NeuroNodeInfoDao = neuroNodeInfoDao;
            this.NeuroNodeProfileDao = neuroNodeProfileDao;
        }

        /// <summary>
        /// Wraps BuildHandler and then sets Bytes, which the handler's Parse reads. Any exception
        /// is logged and turns into null, including null input and an unmatched command: with no
        /// match BuildHandler returns null and the Bytes assignment throws, so callers see null in
        /// every failure case.
        /// </summary>
        public INotificationHandler Get(byte[] bytes, ReadCommand currentReadCommand, INeuroNodeConnection connection)
        {
            try
            {
                INotificationHandler handler = BuildHandler(bytes, currentReadCommand, connection);
                handler.Bytes = bytes;
                return handler;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return null;
            }
        }

        public INotificationHandler BuildHandler(byte[] bytes, ReadCommand currentReadCommand, INeuroNodeConnection connection)
        {
            // Checked before the read command, so a signal frame is handled as a signal update
            // even while a read reply is pending; a null currentReadCommand is harmless only on
            // this path.
            if (bytes.Length == 20 && bytes[0] == 0x80 && bytes[1] == 0x80) // signal update
            {
                // The signal feed handler receives the info DAO and connection here but no profile
                // DAO.
                SignalFeedHandler handler = Factory.CreateSignalFeedHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            // The remaining branches compare with Equals in order and the first match wins; a null
            // pending command throws here and Get turns it into null.
            if (currentReadCommand.Equals(Command.READ_BATTERY_STATUS))
            {
                // Properties are assigned through the concrete type because handlers declare their
                // own DAO properties; BatteryStatusHandler's NeuroNodeInfoDao hides the base one,
                // so setting only the base property would leave the one its Handle uses empty.
                BatteryStatusHandler handler = Factory.CreateBatteryStatusHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_FIRMWARE_VERSION))
            {
                FirmwareVersionHandler handler = Factory.CreateFirmwareVersionHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_SERIAL_NUMBER))
            {
                // The serial number handler needs only the connection, since it stores nothing.
                SerialNumberHandler handler = Factory.CreateSerialNumberHandler();
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_STATIC_SETTINGS))
            {
                StaticSettingsHandler handler = Factory.CreateStaticSettingsHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_DYNAMIC_SETTINGS))
            {
                // Needs the connection as well as the profile DAO, because its Handle reads the
                // connection's device info for the microvolt conversion.
                DynamicSettingsHandler handler = Factory.CreateDynamicSettingsHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_DYNAMIC_SCALING))
            {
                DynamicScalingHandler handler = Factory.CreateDynamicScalingHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_DYNAMIC_SCALING_WINDOW))
            {
                DynamicScalingWindowHandler handler = Factory.CreateDynamicScalingWindowHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_AUTO_BASELINE))
            {
                AutoBaselineHandler handler = Factory.CreateAutoBaselineHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_LONG_PRESS))
            {
                LongPressHandler handler = Factory.CreateLongPressHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_IGNORE_REPEAT))
            {
                IgnoreRepeatHandler handler = Factory.CreateIgnoreRepeatHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_KEYPRESS_DELAY))
            {
                KeypressDelayHandler handler = Factory.CreateKeypressDelayHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_HID_KEY))
            {
                HIDKeyHandler handler = Factory.CreateHIDKeyHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_ACCEL_SWITCH_SETTINGS))
            {
                // Needs the connection to raise the settings-changed notification after storing.
                AccelSwitchSettingsHandler handler = Factory.CreateAccelerometerSwitchSettingsHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_ACCEL_SCALING))
            {
                AccelScalingHandler handler = Factory.CreateAccelScalingHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_MODE))
            {
                // The mode handler stores the mode in the profile DAO and also reports it to the
                // connection.
                ModeHandler handler = Factory.CreateModeHandler();
                handler.NeuroNodeInfoDao = NeuroNodeInfoDao;
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_SHAKE_TO_WAKE))
            {
                // ShakeToWake, UpperLimit and AdvancedHIDKey get only the profile DAO and the
                // connection, no info DAO.
                ShakeToWakeHandler handler = Factory.CreateShakeToWakeHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_UPPER_LIMIT))
            {
                UpperLimitHandler handler = Factory.CreateUpperLimitHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            if (currentReadCommand.Equals(Command.READ_HID_KEY_ADVANCED))
            {
                AdvancedHIDKeyHandler handler = Factory.CreateAdvancedHIDKeyHandler();
                handler.NeuroNodeProfileDao = NeuroNodeProfileDao;
                handler.Connection = connection;
                return handler;
            }

            // Reached for a pending command no branch knows; Get then fails on the null and
            // returns null.
            return null;
        }
    }
}
