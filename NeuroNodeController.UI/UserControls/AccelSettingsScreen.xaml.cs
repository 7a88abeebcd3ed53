/*
 * Loads a stored device profile into this WPF screen's sliders, checkboxes and key lists, and
 * writes the edited values back to the device. InitSettings fills the controls from either the
 * working copy or the saved settings, and shows or enables the switch-tracing and
 * advanced-switching controls only when the connection reports support for them. UpdateSettings
 * rebuilds a profile from the controls through BuildSettings, saves it as the working copy only
 * when it differs, sends it through the service and returns Dirty or Clean. While the screen is
 * visible the device is sent HID_OFF, and HID_ON once it is hidden. A culture change in the
 * localization dictionary asks the user to confirm, then relabels the sliders and key lists.
 */
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using NeuroNodeController.Localization.Extensions;
using NeuroNodeController.UI.Models;
using NeuroNodeController.UI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NeuroNodeController.UI.UserControls
{
    /// <summary>
    /// Interaction logic for AccelSettingsScreen.xaml
    /// </summary>
    public partial class AccelSettingsScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by InitSettings from storage and replaced by UpdateSettings with the profile rebuilt
        /// from the controls.
        /// </summary>
        private NeuroNodeProfile _profile;
        /// <summary>
        /// Name of the last accepted culture. LocalizeDictionary_PropertyChanged compares against
        /// it to detect a new culture, and ShowChangeLanguageDialog restores it when the user
        /// declines.
        /// </summary>
        private string _lastCultureSelected;

        /// <summary>
        /// Connection, service and DAO are assigned from outside and must be set before the screen
        /// is shown, since OnVisibilityChanged sends through Connection as soon as visibility
        /// flips.
        /// </summary>
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeService NeuroNodeService { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }
        private readonly BitmapImage _radioOffImage = new BitmapImage(new Uri("/Images/radio-off.png", UriKind.Relative));
        private readonly BitmapImage _radioOnImage = new BitmapImage(new Uri("/Images/radio-on.png", UriKind.Relative));
        /// <summary>
        /// Backing fields for the bound properties below; the info dialogs also read
        /// _accelSwitchingIsEnabled directly to choose their extra text.
        /// </summary>
        private bool _accelSwitchingIsEnabled;
        private bool _dynamicScalingIsEnabled;
        private bool _advancedSwitchingIsEnabled;
        private AdvancedSwitchingMode _advancedSwitch;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool AccelSwitchingIsEnabled
        {
            get => _accelSwitchingIsEnabled;
            set
            {
                _accelSwitchingIsEnabled = value;
                OnPropertyChanged(nameof(AccelSwitchingIsEnabled));
            }
        }
        
        public bool DynamicScalingIsEnabled
        {
            get => _dynamicScalingIsEnabled;
            set
            {
                _dynamicScalingIsEnabled = value;
                OnPropertyChanged(nameof(DynamicScalingIsEnabled));
            }
        }

        public bool AdvancedSwitchingIsEnabled
        {
            get => _advancedSwitchingIsEnabled;
            set
            {
                _advancedSwitchingIsEnabled = value;
                OnPropertyChanged(nameof(AdvancedSwitchingIsEnabled));
            }
        }

        /// <summary>
        /// Reacts only to a real change of mode: the second-key label and options are enabled just
        /// for SecondHIDKey. Because equal values are ignored, InitSettings sets those two controls
        /// itself rather than relying on this setter.
        /// </summary>
        public AdvancedSwitchingMode AdvancedSwitch
        {
            get => _advancedSwitch;
            set
            {
                if (_advancedSwitch != value)
                {
                    if (value == AdvancedSwitchingMode.SecondHIDKey)
                    {
                        AdvHidKeyLabel.IsEnabled = true;
                        AdvHidKeyOptions.IsEnabled = true;
                    }
                    else
                    {
                        AdvHidKeyLabel.IsEnabled = false;
                        AdvHidKeyOptions.IsEnabled = false;
                    }
                    _advancedSwitch = value;
                    OnPropertyChanged(nameof(AdvancedSwitch));
                }
            }
        }

        /// <summary>
        /// DataContext is the control itself, so XAML bindings resolve against the properties
        /// declared here.
        /// </summary>
        public AccelSettingsScreen()
        {
            InitializeComponent();
            DataContext = this;

            // Remove handler for Window.IsVisibleChanged
            IsVisibleChanged -= OnVisibilityChanged;
            // Removing before adding keeps exactly one subscription; removing a handler that was
            // never added does nothing.
            IsVisibleChanged += OnVisibilityChanged;
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// NewValue true means the control became visible, so HID output is turned off while the
        /// settings are on screen and turned back on when it is hidden.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Connection.Send(Command.HID_OFF);
            }
            else
            {
                Connection.Send(Command.HID_ON);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }


        #endregion

        private List<CultureInfo> _availableCultures;
        public List<CultureInfo> AvailableCultures
        {
            get { return _availableCultures; }
            set
            {
                _availableCultures = value;
                OnPropertyChanged(nameof(AvailableCultures));
            }
        }
        /// <summary>
        /// IsWorkingCopy selects the working copy or the saved settings; both lookups are keyed by
        /// the firmware version series reported by the connection.
        /// </summary>
        public void InitSettings(bool IsWorkingCopy)
        {
            AvailableCultures = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.MergedAvailableCultures.ToList();
            // Remembered so that a later culture change can be told apart from the current one.
            _lastCultureSelected = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.ToString();

            if (IsWorkingCopy)
            {
                _profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
            }
            else
            {
                _profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
            }

            Sensitivity.Value = _profile.Sensitivity;
            AutoBaseline.IsChecked = _profile.AutoBaseline;
            LongPress.IsChecked = _profile.LongPress;
            IgnoreRepeat.Value = _profile.IgnoreRepeat;
            KeypressDelay.Value = _profile.KeypressDelay;

            // Advanced switching needs both firmware support and the user setting; BuildSettings
            // tests the same pair to decide which fields to write.
            AdvancedSwitchingIsEnabled = Connection.SupportsAdvancedSwitching()
                && Properties.Settings.Default.AdvancedSwitchingEnabled;

            // Reset first because the AdvancedSwitch setter only touches these controls when the
            // mode changes. If the property already holds SecondHIDKey and the profile code is 4,
            // the setter does nothing, so case 4 enables them explicitly.
            AdvHidKeyLabel.IsEnabled = false;
            AdvHidKeyOptions.IsEnabled = false;
            // Stored codes 0, 1, 3 and 4 map to modes; any other code, including 2, leaves
            // AdvancedSwitch at whatever it held before.
            switch (_profile.AdvancedSwitch)
            {
                case 0:
                    AdvancedSwitch = AdvancedSwitchingMode.Off;
                    break;
                case 1:
                    AdvancedSwitch = AdvancedSwitchingMode.LongPress;
                    break;
                case 3:
                    AdvancedSwitch = AdvancedSwitchingMode.UpperLimit;
                    break;
                case 4:
                    AdvancedSwitch = AdvancedSwitchingMode.SecondHIDKey;
                    AdvHidKeyLabel.IsEnabled = true;
                    AdvHidKeyOptions.IsEnabled = true;
                    break;
            }

            // NOTE: Next four settings are from the accelerometer upgrade.  Only some firmware
            // will support these
            if (Connection.SupportsSwitchTracing())
            {
                // Enable these if the firmware supports it
                SwitchTracing.IsEnabled = true;
                SwitchTracing.Visibility = Visibility.Visible;
                DeltaActivity.Visibility = Visibility.Hidden;
                DeltaActivityLabel.Visibility = Visibility.Hidden;
                SwitchTracingLabel.Visibility = Visibility.Visible;
                DeltaActivity.IsEnabled = false;
                // On switch-tracing firmware, delta activity is forced off in the loaded profile
                // and its checkbox is hidden and disabled.
                _profile.DeltaActivity = false;
                SwitchTracing.IsChecked = _profile.SwitchTracing;
                DeltaActivity.IsChecked = false;
            }
            else
            {
                // Disable these if the firmware does not support it
                SwitchTracing.IsEnabled = false;
                // Without support, switch tracing is hidden and both boxes are unchecked, while
                // the delta activity controls keep their current visibility.
                SwitchTracing.Visibility = Visibility.Hidden;
                SwitchTracingLabel.Visibility = Visibility.Hidden;
                DeltaActivity.IsChecked = false;
                SwitchTracing.IsChecked = false;
            }

            AccelSwitchingIsEnabled = _profile.AccelSwitching;
            DynamicScalingWindow.Value = _profile.DynamicScalingWindow;
            DynamicScalingIsEnabled = _profile.DynamicScaling;

            // Shake-to-wake runs up to 1000 with ticks and large steps of 100; a stored 0 is shown
            // as 5.
            ShakeToWake.Maximum = 1000;
            ShakeToWake.TickFrequency = ShakeToWake.LargeChange = 100;
            ShakeToWake.Value = _profile.ShakeToWake == 0 ? 5 : _profile.ShakeToWake;

            // Both key lists show LocalizedName and select by Ascii, so the profile's key string
            // is selected only if it equals one entry's Ascii value.
            KeycodeComboBox.ItemsSource = HIDKeyUtils.HID_KEYS;
            KeycodeComboBox.DisplayMemberPath = "LocalizedName";
            KeycodeComboBox.SelectedValuePath = "Ascii";
            KeycodeComboBox.SelectedValue = _profile.HIDKey;

            SecondKeycodeComboBox.ItemsSource = HIDKeyUtils.HID_KEYS;
            SecondKeycodeComboBox.DisplayMemberPath = "LocalizedName";
            SecondKeycodeComboBox.SelectedValuePath = "Ascii";
            SecondKeycodeComboBox.SelectedValue = _profile.SecondHIDKey;

            // Rewrites all five slider labels from the final values, in the dictionary's current
            // culture.
            RefreshSliderLabels();
        }

        /// <summary>
        /// Updates the settings from the controls in the user control and returns the ProfileState
        /// </summary>
        /// <returns>Profile State</returns>
        public ProfileState UpdateSettings(ProfileState currentProfileState)
        {
            // Any state other than Clean means the working copy is the base to compare against and
            // rebuild from.
            bool isWorkingCopy = false;
            if (currentProfileState != ProfileState.Clean)
            {
                isWorkingCopy = true;
            }
            // First, update our _profile object from the controls
            _profile = BuildSettings(isWorkingCopy);
            // Then see if anything has changed

            var needToSave = NeuroNodeProfileDao.SettingsHaveChanged(_profile, isWorkingCopy);
            // The working copy is written only when the DAO reports a difference.
            if (needToSave)
            {
                NeuroNodeProfileDao.UpdateWorkingCopy(_profile);
            }

            // The full profile is sent to the device whether or not anything changed.
            NeuroNodeService.SendAllSettings(_profile);
            // Dirty when the profile is the working copy or something changed; Clean only when a
            // clean saved profile matched the controls.
            if (_profile.Id == Constants.WorkingCopyId || needToSave)
            {
                // Make profile label show '*'
                // because settings have changed
                return ProfileState.Dirty;
            }

            return ProfileState.Clean;
        }

        private void SetEnabled(Control control, bool enabled)
        {
            control.IsEnabled = enabled;
            control.Opacity = enabled ? 1.0 : .25;
            control.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Starts from a freshly retrieved profile, so fields this screen does not edit keep their
        /// stored values; the control values are then copied over it.
        /// </summary>
        private NeuroNodeProfile BuildSettings(bool isWorkingCopy)
        {
            NeuroNodeProfile profile;
            if (isWorkingCopy)
            {
                profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
            }
            else
            {
                profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
            }

            profile.AutoBaseline = AutoBaseline.IsChecked.Value;
            // Delta activity is cleared in both branches; switch tracing is written only when the
            // firmware supports it.
            if (Connection.SupportsSwitchTracing())
            {
                profile.DeltaActivity = false;
                profile.SwitchTracing = SwitchTracing.IsChecked.Value;
            }
            else
            {
                profile.DeltaActivity = false;
            }

            // NOTE: Now rounding the KeypressDelay and IgnoreSwitchRepeats values to 100ms for the GUI
            profile.HIDKey = KeycodeComboBox.SelectedValue.ToString();
            // Dividing by 1000, rounding to one decimal and multiplying back snaps to 100 ms. For
            // example, 1234 becomes 1.234, then 1.2, then 1200. Math.Round rounds ties to even, so
            // 1250 gives 1200.
            profile.KeypressDelay = Convert.ToUInt16(Math.Round(KeypressDelay.Value / 1000, 1) * 1000);
            profile.IgnoreRepeat = Convert.ToUInt16(Math.Round(IgnoreRepeat.Value / 1000, 1) * 1000);
            // Not snapped like the others; Convert.ToUInt16 rounds to the nearest integer and
            // throws OverflowException outside 0 to 65535, and the byte conversion below throws
            // outside 0 to 255.
            profile.DynamicScalingWindow = Convert.ToUInt16(DynamicScalingWindow.Value);
            profile.Sensitivity = Convert.ToByte(Sensitivity.Value);
            profile.ShakeToWake = Convert.ToUInt16(Math.Round(ShakeToWake.Value / 1000, 1) * 1000);

            // With advanced switching available, only the mode code is written and LongPress keeps
            // its stored value. Otherwise only the LongPress checkbox is written and the stored
            // mode code is left untouched. SecondHIDKey is updated only in mode 4.
            if (Connection.SupportsAdvancedSwitching() && Properties.Settings.Default.AdvancedSwitchingEnabled)
            {
                switch (AdvancedSwitch)
                {
                    case AdvancedSwitchingMode.Off:
                        profile.AdvancedSwitch = 0;
                        break;
                    case AdvancedSwitchingMode.LongPress:
                        profile.AdvancedSwitch = 1;
                        break;
                    case AdvancedSwitchingMode.UpperLimit:
                        profile.AdvancedSwitch = 3;
                        break;
                    case AdvancedSwitchingMode.SecondHIDKey:
                        profile.AdvancedSwitch = 4;
                        profile.SecondHIDKey = SecondKeycodeComboBox.SelectedValue.ToString();
                        break;
                }
            }
            else
            {
                profile.LongPress = LongPress.IsChecked.Value;
            }

            return profile;
        }

        /// <summary>
        /// Info dialogs open over the application's main window, cast to MetroWindow.
        /// </summary>
        private async void SensitivityInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"SpatialSensitivity")}", string.Format(ResourceProvider.Get(@"SpatialSensitivityInfo")));
        }

        private async void DynamicScalingWindowInfo_Click(object sender, RoutedEventArgs e)
        {
            // The prompt's format argument is empty when accelerometer switching is on, otherwise
            // the EMG text is inserted.
            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"DynamicWindowTiming")}", string.Format(ResourceProvider.Get(@"DynamicWindowTimingPrompt"),
                _accelSwitchingIsEnabled ? "" : ResourceProvider.Get(@"EMG")));
        }

        private async void ShakeToWakeInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"ShakeToWake")}", string.Format(ResourceProvider.Get(@"ShakeToWakeInfo"),
                _accelSwitchingIsEnabled ? "" : ResourceProvider.Get(@"ShakeToWake")));
        }

        private void DynamicScalingWindow_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            // Shows whole seconds; Convert.ToInt32 rounds ties to even, so 2500 ms shows 2 and
            // 3500 ms shows 4.
            DynamicScalingWindowLabel.Content = $"{ResourceProvider.Get(@"WindowTiming")}: {Convert.ToInt32(e.NewValue / 1000)} (sec)";
        }

        private void DynamicScalingWindowPlus_Click(object sender, RoutedEventArgs e)
        {
            // One-second steps; the slider clamps the result to its own minimum and maximum.
            DynamicScalingWindow.Value += 1000;
        }

        private void DynamicScalingWindowMinus_Click(object sender, RoutedEventArgs e)
        {
            DynamicScalingWindow.Value -= 1000;
        }

        private void SensitivityMinus_Click(object sender, RoutedEventArgs e)
        {
            Sensitivity.Value -= 1.0;
        }

        private void SensitivityPlus_Click(object sender, RoutedEventArgs e)
        {
            Sensitivity.Value += 1.0;
        }

        private void Sensitivity_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            SensitivityLabel.Content = ResourceProvider.Get(@"SpatialSensitivity") + @": " + BuildSensitivity();
        }

        /// <summary>
        /// 0 maps to 2g and 1 maps to 4g; every other value, fractional ones included, maps to 8g.
        /// </summary>
        private string BuildSensitivity()
        {
            return Sensitivity.Value switch
            {
                0 => @"2g",
                1 => @"4g",
                _ => @"8g",
            };
        }

        private void ShakeToWakePlus_Click(object sender, RoutedEventArgs e)
        {
            // Steps of 100 match the 100 ms snapping applied in BuildSettings.
            ShakeToWake.Value += 100;
        }

        private void ShakeToWakeMinus_Click(object sender, RoutedEventArgs e)
        {
            ShakeToWake.Value -= 100;
        }

        private void ShakeToWake_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            // Seconds with one decimal, for example 1500 shows 1.5.
            ShakeToWakeLabel.Content = $@"{ResourceProvider.Get(@"ShakeToWake")} {e.NewValue / 1000:0.0}";
        }

        private async void IgnoreRepeatInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"IgnoreSwitchRepeats")}", ResourceProvider.Get(@"FalseSwitchHelp"));
        }

        private async void KeypressDelayInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"KeypressOffDelay")}", string.Format(ResourceProvider.Get(@"KeypressSliderPrompt"),
                _accelSwitchingIsEnabled ? "" : ResourceProvider.Get(@"EMG")));
        }

        private void IgnoreRepeat_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            IgnoreRepeatLabel.Content = $@"{ResourceProvider.Get(@"IgnoreSwitchRepeatsSec")} {e.NewValue / 1000:0.0}";
        }

        private void IgnoreRepeatPlus_Click(object sender, RoutedEventArgs e)
        {
            IgnoreRepeat.Value += 100;
        }

        private void IgnoreRepeatMinus_Click(object sender, RoutedEventArgs e)
        {
            IgnoreRepeat.Value -= 100;
        }

        private void KeypressDelay_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            KeypressDelayLabel.Content = $@"{ResourceProvider.Get(@"KeypressOffDelaySec")} {e.NewValue / 1000:0.0}";
        }

        private void KeypressDelayPlus_Click(object sender, RoutedEventArgs e)
        {
            KeypressDelay.Value += 100;
        }

        private void KeypressDelayMinus_Click(object sender, RoutedEventArgs e)
        {
            KeypressDelay.Value -= 100;
        }

        /// <summary>
        /// Button texts use CultureInfo.CurrentCulture, not the dictionary culture. On Yes, a
        /// culture that differs from the last accepted one is stored and saved to settings. On No,
        /// the dictionary culture is set back to the last accepted one, which then matches
        /// _lastCultureSelected, so LocalizeDictionary_PropertyChanged does not prompt for it
        /// again.
        /// </summary>
        public async void ShowChangeLanguageDialog()
        {
            var currentCulture = CultureInfo.CurrentCulture;
            MetroDialogSettings settings = new MetroDialogSettings
            {
                AffirmativeButtonText = $"{ResourceProvider.Get(@"Yes", currentCulture).ToUpper()}",
                NegativeButtonText = $"{ResourceProvider.Get(@"No", currentCulture).ToUpper()}"
            };

            // The method is async void, so the caller carries on without waiting for the user's
            // answer.
            var dialogResult = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                $"{ResourceProvider.Get(@"ChangeLanguage", currentCulture)}",
                $"{ResourceProvider.Get(@"ChangeLanguageConfirm", currentCulture)}", MessageDialogStyle.AffirmativeAndNegative, settings);

            if (dialogResult == MessageDialogResult.Affirmative)
            {
                if (WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.ToString() != _lastCultureSelected)
                {
                    _lastCultureSelected = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.ToString();
                    Properties.Settings.Default.Culture = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.ToString();
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = new CultureInfo(_lastCultureSelected);
            }
        }

        /// <summary>
        /// Uses the same label formats as the ValueChanged handlers, but passes the dictionary
        /// culture explicitly so each label follows a culture switch at once.
        /// </summary>
        public void RefreshSliderLabels()
        {
            var currentCulture = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture;
            DynamicScalingWindowLabel.Content = $"{ResourceProvider.Get(@"WindowTiming", currentCulture)}: {Convert.ToInt32(DynamicScalingWindow.Value / 1000)} (sec)";
            IgnoreRepeatLabel.Content = $"{ResourceProvider.Get(@"IgnoreSwitchRepeatsSec", currentCulture)} {IgnoreRepeat.Value / 1000:0.0}";
            KeypressDelayLabel.Content = $"{ResourceProvider.Get(@"KeypressOffDelaySec", currentCulture)} {KeypressDelay.Value / 1000:0.0}";
            SensitivityLabel.Content = $"{ResourceProvider.Get(@"SpatialSensitivity", currentCulture)}" + ": " + BuildSensitivity();
            ShakeToWakeLabel.Content = $@"{ResourceProvider.Get(@"ShakeToWake", currentCulture)} {ShakeToWake.Value / 1000:0.0}";
        }

        /// <summary>
        /// Prompts only when the culture differs from the last accepted one. The labels and lists
        /// are refreshed straight away, before the dialog is answered.
        /// </summary>
        public void LocalizeDictionary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.ToString() != _lastCultureSelected)
            {
                ShowChangeLanguageDialog();
            }
            RefreshSliderLabels();

            int index;

            index = KeycodeComboBox.SelectedIndex;
            // Clearing the selection and refreshing makes each combo box re-read LocalizedName in
            // the new culture, then the old index is restored; this relies on HID_KEYS keeping the
            // same order.
            KeycodeComboBox.SelectedIndex = -1;
            KeycodeComboBox.Items.Refresh();
            KeycodeComboBox.SelectedIndex = index;

            index = SecondKeycodeComboBox.SelectedIndex;
            SecondKeycodeComboBox.SelectedIndex = -1;
            SecondKeycodeComboBox.Items.Refresh();
            SecondKeycodeComboBox.SelectedIndex = index;
        }
    }
}
