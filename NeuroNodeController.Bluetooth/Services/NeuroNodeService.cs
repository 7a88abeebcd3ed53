/*
 * Turns user actions and stored profiles into command sequences on the device connection.
 * SendAllSettings pushes a whole profile in a fixed order: mode, scaling, dynamic threshold,
 * advanced switch behaviour, timing values, HID key, static thresholds, baseline and
 * shake-to-wake. It then reports the applied static, dynamic and accelerometer settings back to
 * the connection. Thresholds go out in the unit of the active mode: accelerometer values as
 * stored, electrode values converted from microvolts to A/D units using the connection's node
 * info.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using Serilog;
using System;

namespace NeuroNodeController.Bluetooth.Services
{
    /// <summary>
    /// Small service layer for Bluetooth-related business logic that shouldn't live in the view model.
    /// Using a service layer makes it easier to unit test en isolate functionality.
    /// </summary>
    public class NeuroNodeService : INeuroNodeService
    {
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public NeuroNodeService(INeuroNodeConnection connection, INeuroNodeProfileDao neuroNodeProfileDao)
        {
            Connection = connection;
            NeuroNodeProfileDao = neuroNodeProfileDao;
        }

        /// <summary>
        /// Persist settings
        /// </summary>
        public void SaveSettings()
        {
            Connection.Send(Command.SAVE_SETTINGS);
        }

        /// <summary>
        /// This function rests the baseline by toggling the baseline auto calibration.
        /// </summary>
        public void ResetRestingLevel()
        {
            // Off must come before on. After the pair, auto-baseline is enabled whatever its
            // earlier state was.
            Connection.Send(Command.AUTO_BASELINE_OFF);
            Connection.Send(Command.AUTO_BASELINE_ON);
        }

        public void Play()
        {
            // Analog output is enabled only when the profile store reports accelerometer switching
            // off. HID and the feed start in both cases.
            if (!NeuroNodeProfileDao.AccelSwitchingIsEnabled())
            {
                Connection.Send(Command.ANALOG_ON);
            }
            Connection.Send(Command.HID_ON);
            Connection.Send(Command.START_FEED);
        }

        public void ReadSettings()
        {
            Log.Debug("Requesting settings from device");
            // Requests all basic settings in one call. The upper limit and the second HID key are
            // read separately by ReadAdvancedSettings.
            Connection.Send(
                Command.READ_MODE,
                Command.READ_FIRMWARE_VERSION,
                Command.READ_SERIAL_NUMBER,
                Command.READ_BATTERY_STATUS,
                Command.READ_ACCEL_SWITCH_SETTINGS,
                Command.READ_ACCEL_SCALING,
                Command.READ_DYNAMIC_SCALING,
                Command.READ_STATIC_SETTINGS,
                Command.READ_DYNAMIC_SETTINGS,
                Command.READ_AUTO_BASELINE,
                Command.READ_LONG_PRESS,
                Command.READ_IGNORE_REPEAT,
                Command.READ_KEYPRESS_DELAY,
                Command.READ_DYNAMIC_SCALING_WINDOW,
                Command.READ_HID_KEY,
                Command.READ_SHAKE_TO_WAKE);
        }

        public void ReadAdvancedSettings()
        {
            Connection.Send(
                Command.READ_UPPER_LIMIT,
                Command.READ_HID_KEY_ADVANCED);
        }

        public void ReadMode()
        {
            Connection.Send(Command.READ_MODE);
        }

        private void SendHIDKey(string hidKeyAscii)
        {
            // FromAscii returns null for any code not in HID_KEYS, such as null or the unpadded
            // "44". In that case nothing is sent and no error is raised.
            var hidKey = HIDKeyUtils.FromAscii(hidKeyAscii);
            if (hidKey != null)
            {
                Connection.Send(new SendHIDKey(hidKey));
            }
        }

        private void SendAdvancedHIDKey(string hidKeyAscii)
        {
            var hidKey = HIDKeyUtils.FromAscii(hidKeyAscii);
            if (hidKey != null)
            {
                Connection.Send(new SendAdvancedHIDKey(hidKey));
            }
        }

        private void SendShakeToWake(ushort sliderVal)
        {
            // Both levels come from one slider value; for example, 1000 gives a low of 1000 and a
            // high of 1500.
            var shakeToWakeSettings = new ShakeToWakeSettings()
            {
                Low = ShakeToWakeSettings.SliderToLow(sliderVal),
                High = ShakeToWakeSettings.SliderToHigh(sliderVal),
            };
            Connection.Send(new SendShakeToWake(shakeToWakeSettings.Low, shakeToWakeSettings.High));
        }
        private void SendThresholdAndSignalOff(NeuroNodeProfile profile)
        {
            // Accelerometer profiles hold milli-g values that are sent as they are, while
            // electrode values are converted. Convert.ToUInt16 rounds to the nearest integer and
            // throws if the value falls outside 0 to 65535.
            if (profile.AccelSwitching)
            {
                Connection.SendStaticSignalOn(Convert.ToUInt16(profile.StaticAccelThreshold));
                Connection.SendStaticSignalOff(Convert.ToUInt16(profile.StaticAccelSignalOff));
                // Send upper limit if user has set an advanced switch with the upper limit behavior
                if (Connection.SupportsAdvancedSwitching() && (profile.AdvancedSwitch == (int)AdvancedSwitchingMode.UpperLimit || profile.AdvancedSwitch == (int)AdvancedSwitchingMode.SecondHIDKey))
                {
                    if (profile.DynamicScaling)
                    {
                        Connection.SendUpperLimit(Convert.ToUInt16(profile.DynamicAccelUpperLimit));
                    }
                    else
                    {
                        Connection.SendUpperLimit(Convert.ToUInt16(profile.StaticAccelUpperLimit));
                    }
                }
            }
            else
            {
                // On a node with MaxMicrovolts 4095, 200 µV becomes 200 × 4095 / 800 = 1023.75,
                // which is sent as 1024.
                Connection.SendStaticSignalOn(ToAdUnits(profile.StaticThreshold));
                Connection.SendStaticSignalOff(ToAdUnits(profile.StaticSignalOff));
                // Send upper limit if user has set an advanced switch with the upper limit behavior
                if (Connection.SupportsAdvancedSwitching() && (profile.AdvancedSwitch == (int)AdvancedSwitchingMode.UpperLimit
                    || profile.AdvancedSwitch == (int)AdvancedSwitchingMode.SecondHIDKey))
                {
                    if (profile.DynamicScaling)
                    {
                        Connection.SendUpperLimit(ToAdUnits(profile.DynamicUpperLimit));
                    }
                    else
                    {
                        Connection.SendUpperLimit(ToAdUnits(profile.StaticUpperLimit));
                    }
                }
            }
        }

        private void SendDynamicThreshold(NeuroNodeProfile profile, bool accelSwitchingIsEnabled)
        {
            // Every caller here passes profile.AccelSwitching as this flag.
            if (accelSwitchingIsEnabled)
            {
                Connection.SendDynamicSignalOn(Convert.ToUInt16(profile.DynamicAccelThreshold));
            }
            else
            {
                Connection.SendDynamicSignalOn(ToAdUnits(profile.DynamicThreshold));
            }
        }

        /// <summary>
        /// Sends all the settings from a NeuroNode profile
        /// </summary>
        /// <param name="profile"></param>
        public void SendAllSettings(NeuroNodeProfile profile)
        {
            // Analog is turned off exactly when accelerometer switching is on, and turned on
            // otherwise.
            Connection.Send(profile.AccelSwitching ? Command.ANALOG_OFF : Command.ANALOG_ON);
            Connection.Send(profile.AccelSwitching ? Command.ACCELEROMETER_SWITCHING_ON : Command.ACCELEROMETER_SWITCHING_OFF);
            Connection.Send(new SendAccelerometerScaling(profile.XScaling, profile.YScaling, profile.ZScaling));

            Connection.Send(profile.DynamicScaling ? Command.DYNAMIC_SCALING_ON : Command.DYNAMIC_SCALING_OFF);
            Connection.Send(new SendAccelerometerSensitivity(profile.Sensitivity));

            SendDynamicThreshold(profile, profile.AccelSwitching);
            // Nodes without advanced switching get only the plain LongPress flag. Other nodes get
            // one command per AdvancedSwitchingMode, and an AdvancedSwitch value that matches no
            // case sends nothing.
            if (Connection.SupportsAdvancedSwitching())
            {
                switch (profile.AdvancedSwitch)
                {
                    case (int)AdvancedSwitchingMode.Off:
                        Connection.Send(Command.LONG_PRESS_OFF);
                        break;
                    case (int)AdvancedSwitchingMode.LongPress:
                        Connection.Send(Command.LONG_PRESS_ON);
                        break;
                    case (int)AdvancedSwitchingMode.UpperLimit:
                        Connection.Send(Command.UPPER_LIMIT_ON);
                        break;
                    case (int)AdvancedSwitchingMode.SecondHIDKey:
                        Connection.Send(Command.ADVANCED_SWITCH_ON);
                        // The second key follows the mode command. If the key is unknown, the mode
                        // stays on but no key is sent.
                        SendAdvancedHIDKey(profile.SecondHIDKey);
                        break;
                }
            }
            else
            {
                Connection.Send(profile.LongPress ? Command.LONG_PRESS_ON : Command.LONG_PRESS_OFF);
            }

            Connection.Send(new SendIgnoreRepeat(profile.IgnoreRepeat));
            Connection.Send(new SendKeypressDelay(profile.KeypressDelay));
            // DynamicSignalOff is sent without unit conversion in both switching modes, unlike the
            // dynamic threshold.
            Connection.Send(new SendDynamicSignalOff(profile.DynamicSignalOff));
            Connection.Send(new SendDynamicScalingWindow(profile.DynamicScalingWindow));
            SendHIDKey(profile.HIDKey);

            SendThresholdAndSignalOff(profile);

            Connection.Send(profile.AutoBaseline ? Command.AUTO_BASELINE_ON : Command.AUTO_BASELINE_OFF);
            SendShakeToWake(profile.ShakeToWake);
            // Runs after all sends, so listeners on the connection see the values that were just
            // sent.
            OnSettingsSent(profile);
        }

        /// <summary>
        /// Resends only the threshold values and the upper limit, then notifies the connection the
        /// same way SendAllSettings does.
        /// </summary>
        public void SendThresholdSettings(NeuroNodeProfile profile)
        {
            SendDynamicThreshold(profile, profile.AccelSwitching);
            SendThresholdAndSignalOff(profile);
            OnSettingsSent(profile);
        }

        private void OnSettingsSent(NeuroNodeProfile profile)
        {
            // Accelerometer thresholds are reported in g (milli-g divided by 1000, so 1500 becomes
            // 1.5). Electrode thresholds are reported in stored microvolts, not the A/D units that
            // were sent.
            if (profile.AccelSwitching)
            {
                Connection.OnStaticSettingsChanged(SignalFeedUtils.ToGs(profile.StaticAccelThreshold),
                    SignalFeedUtils.ToGs(profile.StaticAccelSignalOff));
            }
            else
            {
                Connection.OnStaticSettingsChanged(profile.StaticThreshold, profile.StaticSignalOff);
            }
            Connection.OnDynamicSettingsEnabledChanged(profile.DynamicScaling);
            Connection.OnAccelSettingsChanged(profile.AccelSwitching, profile.Sensitivity);
        }

        private UInt16 ToAdUnits(double value)
        {
            // Uses the connection's current node info. With none, SignalFeedUtils assumes 4095, so
            // 800 µV maps to 4095 units.
            return Convert.ToUInt16(SignalFeedUtils.MicrovoltsToAdUnits(value, Connection.NeuroNodeInfo));
        }
    }
}
