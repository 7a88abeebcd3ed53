/*
 * Shows a device profile's signal thresholds, scaling and display options on sliders and check
 * boxes, and writes them back. InitSettings loads a profile from the DAO for the connection's
 * firmware series and fills the controls. It then picks a switching mode, and
 * RefreshSignalOnOffSettings uses that mode to set slider ranges and load values from either the
 * accelerometer fields or the other fields of _profile. UpdateSettings and UpdateThresholdSettings
 * go the other way: they build a profile from the controls, store it as the working copy when the
 * DAO reports a change, send it through the service and return Dirty or Clean. The control is its
 * own DataContext, and showing or hiding it sends HID_OFF or HID_ON over the connection.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using NeuroNodeController.Data.Models;
using NeuroNodeController.Data.Interfaces;
using System.ComponentModel;
using System.Windows.Media;
using NeuroNodeController.Localization.Extensions;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.UI.Models;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Commands;
using MahApps.Metro.Controls;

namespace NeuroNodeController.UI.UserControls
{
    /// <summary>
    /// Interaction logic for SettingsScreen.xaml
    /// </summary>
    public partial class SettingsScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Read by every label, range and field choice to pick accelerometer ("g", values divided
        /// by 1000) or the other unit. InitSettings and the GraphSwitchingMode setter write it
        /// directly, not through the property, so those writes raise no PropertyChanged.
        /// </summary>
        private bool _accelSwitchingIsEnabled;
        private bool _dynamicScalingIsEnabled;

        /// <summary>
        /// These three must be assigned by the host before the control first becomes visible or
        /// InitSettings runs, since the visibility handler and the load and save paths call them
        /// without null checks.
        /// </summary>
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeService NeuroNodeService { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public bool AccelSwitchingIsEnabled
        {
            get { return _accelSwitchingIsEnabled; }
            set
            {
                _accelSwitchingIsEnabled = value;
                OnPropertyChanged("AccelSwitchingIsEnabled");
            }
        }

        /// <summary>
        /// Every assignment re-runs EnableStaticOrDynamic, even when the value does not change.
        /// That call reloads slider values from _profile, so _profile must already be loaded.
        /// </summary>
        public bool DynamicScalingIsEnabled
        {
            get { return _dynamicScalingIsEnabled; }
            set
            {
                _dynamicScalingIsEnabled = value;
                OnPropertyChanged("DynamicScalingIsEnabled");
                // Runs after the notification. Because it ends in RefreshSignalOnOffSettings, any
                // slider edits made since _profile was last loaded or built are replaced by
                // _profile's stored values.
                EnableStaticOrDynamic(_dynamicScalingIsEnabled);
            }
        }

        /// <summary>
        /// Private auto-property used as the backing store for AdvancedSwithOptionIsSelected;
        /// InitSettings resets it to false and sets it true only for advanced switch values 3 or 4.
        /// </summary>
        private bool _advancedSwithOptionIsSelected { get; set; }

        public bool AdvancedSwithOptionIsSelected {
            get { return _advancedSwithOptionIsSelected; }
            set 
            {
                _advancedSwithOptionIsSelected = value;
                OnPropertyChanged("AdvancedSwithOptionIsSelected");
            }
        }

        private bool _upperLimitIsEnabled;

        /// <summary>
        /// Selects the "UpperLimit" caption for the static and dynamic upper-limit labels.
        /// InitSettings sets it only when advanced switching is available and the profile's
        /// AdvancedSwitch is 3.
        /// </summary>
        public bool UpperLimitIsEnabled
        {
            get { return _upperLimitIsEnabled; }
            set 
            { 
                _upperLimitIsEnabled = value;
                OnPropertyChanged("UpperLimitIsEnabled");
            }
        }

        private bool _secondswitchIsEnabled { get; set; }

        /// <summary>
        /// Selects the "SecondSwitch" caption for the upper-limit labels instead. InitSettings sets
        /// it only for AdvancedSwitch 4.
        /// </summary>
        public bool SecondSwitchIsEnabled
        {
            get { return _secondswitchIsEnabled; }
            set 
            {
                _secondswitchIsEnabled = value;
                OnPropertyChanged("SecondSwitchIsEnabled");
            }
        }

        private bool _otherSwitchingIsEnabled;

        /// <summary>
        /// True when the profile's Mode is a non-empty value other than "032". In that case the EMG
        /// check box is disabled, and leaving Spatial selects OTHER rather than EMG.
        /// </summary>
        public bool OtherSwitchingIsEnabled
        {
            get { return _otherSwitchingIsEnabled; }
            set
            {
                _otherSwitchingIsEnabled = value;
                OnPropertyChanged("OtherSwitchingIsEnabled");
            }
        }

        private SwitchingMode _graphswitchingmode;
        /// <summary>
        /// The setter keeps the two check boxes in step with the mode, so they behave as a mutually
        /// exclusive pair. Once a profile is loaded, it also sets the accelerometer flag (SPATIAL
        /// gives true; EMG and OTHER give false) and refreshes ranges. For example, going from
        /// SPATIAL to EMG moves YAxisMax from a 100–8000 range to 10–800 and reloads it from
        /// _profile.YAxisMax.
        /// </summary>
        public SwitchingMode GraphSwitchingMode
        {
            get { return _graphswitchingmode; }
            set
            {
                _graphswitchingmode = value;
                OnPropertyChanged("GraphSwitchingMode");
                cbEMG.IsChecked = value == SwitchingMode.EMG;
                cbSpatial.IsChecked = value == SwitchingMode.SPATIAL;

                // Before InitSettings has loaded a profile, only the check boxes change; the
                // accelerometer flag and slider ranges are left as they are.
                if (_profile != null)
                {
                    if (value == SwitchingMode.SPATIAL)
                    {
                        _accelSwitchingIsEnabled = true;
                    }
                    else
                    {
                        _accelSwitchingIsEnabled = false;
                    }
                    RefreshSignalOnOffSettings();
                }
            }
        }

        /// <summary>
        /// Holds the profile last loaded by InitSettings or built by an Update call. The refresh
        /// methods read slider values from it, so after an update they show the values just built.
        /// </summary>
        private NeuroNodeProfile _profile;

        public SettingsScreen()
        {
            InitializeComponent();
            // Makes XAML bindings resolve against the flag properties declared here.
            DataContext = this;
            
            // On a new instance the removal does nothing; it leaves exactly one handler attached.
            IsVisibleChanged -= OnVisibilityChanged;
            IsVisibleChanged += OnVisibilityChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Showing the screen sends HID_OFF and hiding it sends HID_ON. The handler uses Connection
        /// unguarded, so Connection must be set before the first visibility change.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                Connection.Send(Command.HID_OFF);
                return;
            }

            Connection.Send(Command.HID_ON);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Saves the on-screen settings and sends all of them to the device. Any state other than
        /// Clean counts as dirty, so the build starts from the stored working copy instead of the
        /// full settings. The result is Dirty when the built profile has the working-copy Id or the
        /// DAO reports a change. For example, a Clean state, a non-working-copy Id and no reported
        /// change returns Clean; the same call with a reported change returns Dirty.
        /// </summary>
        public ProfileState UpdateSettings(ProfileState currentProfileState)
        {
            // Copies the visual-signal flag and the Y-axis maximum into the connection's
            // preferences before the profile is built; this happens whatever the profile state is.
            UpdatePreferences(Connection.Preferences);

            bool isDirty = false;
            if(currentProfileState != ProfileState.Clean)
            {
                isDirty = true;
            }
            _profile = BuildSettings(isDirty);
            var settingsHaveChanged = NeuroNodeProfileDao.SettingsHaveChanged(_profile, isDirty);

            if (settingsHaveChanged)
            {
                // Only a reported change overwrites the stored working copy; the profile is sent
                // below either way.
                NeuroNodeProfileDao.UpdateWorkingCopy(_profile);
            }

            // Everything in the built profile goes out, even when nothing changed.
            NeuroNodeService.SendAllSettings(_profile);

            if (_profile.Id == Constants.WorkingCopyId || settingsHaveChanged)
            {
                return ProfileState.Dirty;
            }
            return ProfileState.Clean;
        }

        /// <summary>
        /// Follows the same steps and return rule as UpdateSettings, except that only the threshold
        /// part of the profile is sent.
        /// </summary>
        public ProfileState UpdateThresholdSettings(ProfileState currentProfileState)
        {
            UpdatePreferences(Connection.Preferences);

            bool isDirty = false;
            if (currentProfileState != ProfileState.Clean)
            {
                isDirty = true;
            }
            _profile = BuildSettings(isDirty);
            var settingsHaveChanged = NeuroNodeProfileDao.SettingsHaveChanged(_profile, isDirty);

            if (settingsHaveChanged)
            {
                NeuroNodeProfileDao.UpdateWorkingCopy(_profile);
            }

            NeuroNodeService.SendThresholdSettings(_profile);

            if (_profile.Id == Constants.WorkingCopyId || settingsHaveChanged)
            {
                return ProfileState.Dirty;
            }
            return ProfileState.Clean;
        }

        /// <summary>
        /// Static thresholds must have signal-on at or above signal-off; dynamic scaling skips the
        /// check. For example, static on 50 and off 60 returns false, while the same sliders with
        /// dynamic scaling on return true.
        /// </summary>
        public bool IsValidAmplitude()
        {
            if (DynamicScalingIsEnabled) return true;
            return StaticSignalOn.Value >= StaticSignalOff.Value;
        }

        /// <summary>
        /// Starts from a stored profile (the working copy when isWorkingCopy is true), so fields
        /// this screen does not edit keep their stored values. Only the mode's own threshold fields
        /// are overwritten: in SPATIAL the EMG thresholds and YAxisMax stay as stored, and the
        /// other way round otherwise.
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

            // IsChecked is a nullable bool, so an indeterminate (null) check box makes this cast
            // throw InvalidOperationException.
            profile.AudioSignal = (bool)AudioSignal.IsChecked;
            profile.VisualSignal = (bool)VisualSignal.IsChecked;

            profile.DynamicScaling = DynamicScalingIsEnabled;

            // The dynamic signal-off percentage is written outside the mode branch, so both modes
            // share one value. Convert.ToInt16 rounds half to even, so 12.5 becomes 12.
            profile.DynamicSignalOff = Convert.ToInt16(DynamicSignalOff.Value);

            if (GraphSwitchingMode == SwitchingMode.SPATIAL)
            {
                profile.StaticAccelThreshold = Convert.ToInt16(StaticSignalOn.Value);
                profile.StaticAccelUpperLimit = Convert.ToInt16(StaticUpperLimit.Value);
                profile.StaticAccelSignalOff = Convert.ToInt16(StaticSignalOff.Value);

                profile.DynamicAccelThreshold = Convert.ToInt16(DynamicSignalOn.Value);
                profile.DynamicAccelUpperLimit = Convert.ToInt16(DynamicUpperLimit.Value);

                profile.SpatialYAxisMax = Convert.ToInt16(YAxisMax.Value);

                // Stored so that a later InitSettings restores the same mode from AccelSwitching.
                profile.AccelSwitching = true;
            }
            else
            {
                profile.StaticThreshold = Convert.ToInt16(StaticSignalOn.Value);
                profile.StaticUpperLimit = Convert.ToInt16(StaticUpperLimit.Value);
                profile.StaticSignalOff = Convert.ToInt16(StaticSignalOff.Value);

                profile.DynamicThreshold = Convert.ToInt16(DynamicSignalOn.Value);
                profile.DynamicUpperLimit = Convert.ToInt16(DynamicUpperLimit.Value);

                profile.YAxisMax = Convert.ToInt16(YAxisMax.Value);

                profile.AccelSwitching = false;
            }

            profile.ShowX = (bool)XCoordinate.IsChecked;
            profile.ShowY = (bool)YCoordinate.IsChecked;
            profile.ShowZ = (bool)ZCoordinate.IsChecked;

            // Convert.ToByte rounds and throws OverflowException for values outside 0–255.
            profile.XScaling = Convert.ToByte(XScaling.Value);
            profile.YScaling = Convert.ToByte(YScaling.Value);
            profile.ZScaling = Convert.ToByte(ZScaling.Value);


            return profile;
        }

        /// <summary>
        /// Loads the profile into the controls. The order of steps matters. The accelerometer flag
        /// is set from the profile before the DynamicScalingIsEnabled setter triggers a refresh, so
        /// the ranges match the stored mode. The switching mode is chosen last, and it refreshes
        /// once more.
        /// </summary>
        public void InitSettings(bool IsWorkingCopy = false)
        {
            if(IsWorkingCopy)
            {
                _profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
            }
            else
            {
                _profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
            }

            _accelSwitchingIsEnabled = _profile.AccelSwitching;

            // UpperLimitIsEnabled and SecondSwitchIsEnabled are not reset here. They keep their
            // earlier values unless AdvancedSwitch is 3 or 4 and advanced switching is both
            // supported by the connection and enabled in the app settings.
            AdvancedSwithOptionIsSelected = false;

            if(Connection.SupportsAdvancedSwitching() && Properties.Settings.Default.AdvancedSwitchingEnabled){
                if(_profile.AdvancedSwitch == 3){
                    UpperLimitIsEnabled = true;
                    SecondSwitchIsEnabled = false;
                    AdvancedSwithOptionIsSelected = true;
                }
                if(_profile.AdvancedSwitch == 4){
                    UpperLimitIsEnabled = false;
                    SecondSwitchIsEnabled = true;
                    AdvancedSwithOptionIsSelected = true;
                }
            }

            AudioSignal.IsChecked = _profile.AudioSignal;
            VisualSignal.IsChecked = _profile.VisualSignal;

            // DynamicSignalOn and DynamicUpperLimit take the non-accelerometer values here. The
            // refreshes that follow replace them with the accelerometer fields when the flag is
            // on.
            DynamicSignalOn.Value = _profile.DynamicThreshold;
            DynamicSignalOff.Value = _profile.DynamicSignalOff;
            DynamicUpperLimit.Value = _profile.DynamicUpperLimit;
            
            // The setter already enables the right control group and refreshes ranges, values and
            // labels; the explicit refresh below repeats that.
            DynamicScalingIsEnabled = _profile.DynamicScaling;

            RefreshSignalOnOffSettings();

            XCoordinate.IsChecked = _profile.ShowX;
            YCoordinate.IsChecked = _profile.ShowY;
            ZCoordinate.IsChecked = _profile.ShowZ;

            XScaling.Value = _profile.XScaling;
            YScaling.Value = _profile.YScaling;
            ZScaling.Value = _profile.ZScaling;

            // A null or empty Mode, or "032", counts as the default case, where EMG stays
            // selectable and the mode is either SPATIAL or EMG.
            if (string.IsNullOrEmpty(_profile.Mode) || _profile.Mode.Length < 1 || _profile.Mode == "032")
            {
                OtherSwitchingIsEnabled = false;
                cbEMG.IsEnabled = true;      
                      
                if (_accelSwitchingIsEnabled)
                {
                    // Going through the property re-derives the accelerometer flag from the mode
                    // (SPATIAL gives true, matching the profile) and re-syncs the check boxes.
                    GraphSwitchingMode = SwitchingMode.SPATIAL; 
                    YAxisMax.Value = _profile.SpatialYAxisMax;
                }
                else
                {
                    GraphSwitchingMode = SwitchingMode.EMG;
                    YAxisMax.Value = _profile.YAxisMax;
                }

                return;
            }

            // Any other Mode disables EMG; a profile without accelerometer switching lands in
            // OTHER.
            OtherSwitchingIsEnabled = true;
            cbEMG.IsEnabled = false;

            if (_accelSwitchingIsEnabled)
            {
                GraphSwitchingMode = SwitchingMode.SPATIAL;
                YAxisMax.Value = _profile.SpatialYAxisMax;
                return;
            }

            GraphSwitchingMode = SwitchingMode.OTHER;
            YAxisMax.Value = _profile.YAxisMax;
        }

        /// <summary>
        /// Toggles Static and Dynamic Settings according to the
        /// argument received (dynamicScalingEnabled).
        /// </summary>
        private void EnableStaticOrDynamic(bool dynamicScalingEnabled)
        {
            // SetEnabled hides each disabled control, so only one group, static or dynamic, is
            // visible at a time. The info buttons are toggled through Visibility alone.
            SetEnabled(StaticSignalOn, !dynamicScalingEnabled);
            StaticSignalOnInfo.Visibility = !dynamicScalingEnabled ? Visibility.Visible : Visibility.Hidden;
            SetEnabled(StaticSignalOnLabel, !dynamicScalingEnabled);
            SetEnabled(StaticSignalOnPlus, !dynamicScalingEnabled);
            SetEnabled(StaticSignalOnMinus, !dynamicScalingEnabled);
            SetEnabled(StaticSignalOff, !dynamicScalingEnabled);
            SetEnabled(StaticSignalOffLabel, !dynamicScalingEnabled);
            StaticSignalOffInfo.Visibility = !dynamicScalingEnabled ? Visibility.Visible : Visibility.Hidden;
            SetEnabled(StaticSignalOffPlus, !dynamicScalingEnabled);
            SetEnabled(StaticSignalOffMinus, !dynamicScalingEnabled);
            
            SetEnabled(DynamicSignalOn, dynamicScalingEnabled);
            DynamicSignalOnInfo.Visibility = dynamicScalingEnabled ? Visibility.Visible : Visibility.Hidden;
            SetEnabled(DynamicSignalOnLabel, dynamicScalingEnabled);
            SetEnabled(DynamicSignalOnPlus, dynamicScalingEnabled);
            SetEnabled(DynamicSignalOnMinus, dynamicScalingEnabled);
            SetEnabled(DynamicSignalOff, dynamicScalingEnabled);
            DynamicSignalOffInfo.Visibility = dynamicScalingEnabled ? Visibility.Visible : Visibility.Hidden;
            SetEnabled(DynamicSignalOffLabel, dynamicScalingEnabled);
            SetEnabled(DynamicSignalOffPlus, dynamicScalingEnabled);
            SetEnabled(DynamicSignalOffMinus, dynamicScalingEnabled);

            SetEnabled(StaticUpperLimit, !dynamicScalingEnabled);
            SetEnabled(StaticUpperLimitLabel, !dynamicScalingEnabled);
            SetEnabled(StaticUpperLimitPlus, !dynamicScalingEnabled);
            SetEnabled(StaticUpperLimitMinus, !dynamicScalingEnabled);
            SetEnabled(DynamicUpperLimit, dynamicScalingEnabled);
            SetEnabled(DynamicUpperLimitLabel, dynamicScalingEnabled);
            SetEnabled(DynamicUpperLimitPlus, dynamicScalingEnabled);
            SetEnabled(DynamicUpperLimitMinus, dynamicScalingEnabled);

            RefreshSignalOnOffSettings();
            RefreshStaticDynamicLabels();            
        }

        /// <summary>
        /// Sets each slider's range and step for the active unit, then loads its value from
        /// _profile. RangeBase coerces a value into the new range, so a stored EMG threshold of 0
        /// shows as 1. Accelerometer values are thousandths of g: 1500 appears as 1.50 g, and the
        /// 10–8000 range spans 0.01–8.00 g.
        /// </summary>
        public void RefreshSignalOnOffSettings()
        {
            if (_accelSwitchingIsEnabled)
            {
                YAxisMax.Minimum = 100.0;
                YAxisMax.Maximum = 8000.0;
                YAxisMax.TickFrequency = YAxisMax.LargeChange = 100.0;
                YAxisMax.Value = _profile.SpatialYAxisMax;
                UpdateYAxisMaxLabel(YAxisMax.Value);

                StaticSignalOn.Minimum = 10.0;
                StaticSignalOn.Maximum = 8000.0;
                StaticSignalOn.TickFrequency = StaticSignalOn.LargeChange = 10.0;
                StaticSignalOn.Value = _profile.StaticAccelThreshold;

                // StaticSignalOff's Minimum is not set in either branch, so it keeps whatever it
                // already had.
                StaticSignalOff.Maximum = 8000.0;
                StaticSignalOff.TickFrequency = StaticSignalOff.LargeChange = 10.0;
                StaticSignalOff.Value = _profile.StaticAccelSignalOff;

                DynamicSignalOn.Minimum = 10.0;
                DynamicSignalOn.Maximum = 8000.0;
                DynamicSignalOn.TickFrequency = DynamicSignalOn.LargeChange = 10.0;
                DynamicSignalOn.Value = _profile.DynamicAccelThreshold;

                StaticUpperLimit.Minimum = 10.0;
                StaticUpperLimit.Maximum = 8000.0;
                StaticUpperLimit.TickFrequency = StaticUpperLimit.LargeChange = 10.0;
                StaticUpperLimit.Value = _profile.StaticAccelUpperLimit;

                DynamicUpperLimit.Minimum = 10.0;
                DynamicUpperLimit.Maximum = 8000.0;
                DynamicUpperLimit.TickFrequency = DynamicUpperLimit.LargeChange = 10.0;
                DynamicUpperLimit.Value = _profile.DynamicAccelUpperLimit;
            }
            else
            {
                YAxisMax.Minimum = 10.0;
                YAxisMax.Maximum = 800.0;
                YAxisMax.TickFrequency = YAxisMax.LargeChange = 10.0;
                YAxisMax.Value = _profile.YAxisMax;
                UpdateYAxisMaxLabel(YAxisMax.Value);

                StaticSignalOn.Minimum = 1.0;
                StaticSignalOn.Maximum = 800.0;
                StaticSignalOn.TickFrequency = StaticSignalOn.LargeChange = 1.0;
                StaticSignalOn.Value = _profile.StaticThreshold;

                StaticSignalOff.Maximum = 800.0;
                StaticSignalOff.TickFrequency = StaticSignalOff.LargeChange = 1.0;
                StaticSignalOff.Value = _profile.StaticSignalOff;

                DynamicSignalOn.Minimum = 1.0;
                DynamicSignalOn.Maximum = 800.0;
                DynamicSignalOn.TickFrequency = DynamicSignalOn.LargeChange = 1.0;
                DynamicSignalOn.Value = _profile.DynamicThreshold;

                StaticUpperLimit.Minimum = 1.0;
                StaticUpperLimit.Maximum = 800.0;
                StaticUpperLimit.TickFrequency = StaticUpperLimit.LargeChange = 1.0;
                StaticUpperLimit.Value = _profile.StaticUpperLimit;

                DynamicUpperLimit.Minimum = 1.0;
                DynamicUpperLimit.Maximum = 800.0;
                DynamicUpperLimit.TickFrequency = DynamicUpperLimit.LargeChange = 1.0;
                DynamicUpperLimit.Value = _profile.DynamicUpperLimit;
            }

            // The dynamic signal-off is a percentage from 0 to 300 in steps of 10, the same in
            // both modes. Its value is not reloaded here.
            DynamicSignalOff.Minimum = 0.0;
            DynamicSignalOff.Maximum = 300.0;
            DynamicSignalOff.TickFrequency = DynamicSignalOff.LargeChange = 10.0;

            // Only the visible group's labels are refreshed; the hidden group's labels keep their
            // old text until the scaling mode flips.
            if (_dynamicScalingIsEnabled)
            {
                UpdateDynamicSignalOnLabel(DynamicSignalOn.Value);
                UpdateDynamicSignalOffLabel(DynamicSignalOff.Value);
                UpdateDynamicUpperLimitLabel(DynamicUpperLimit.Value);                
            }
            else
            {
                UpdateStaticSignalOnLabel(StaticSignalOn.Value);                
                UpdateStaticSignalOffLabel(StaticSignalOff.Value);                
                UpdateStaticUpperLimitLabel(StaticUpperLimit.Value);                
            }
        }

        /// <summary>
        /// Repeats the label refresh without touching ranges or values. The Y-axis label is taken
        /// from _profile for the active mode, not from the slider, so an unsaved slider change is
        /// not shown by this call.
        /// </summary>
        public void RefreshStaticDynamicLabels()
        {            
            if (_dynamicScalingIsEnabled)
            {
                UpdateDynamicSignalOnLabel(DynamicSignalOn.Value);
                UpdateDynamicSignalOffLabel(DynamicSignalOff.Value);
                UpdateDynamicUpperLimitLabel(DynamicUpperLimit.Value);
            }
            else
            {
                UpdateStaticSignalOnLabel(StaticSignalOn.Value);                
                UpdateStaticSignalOffLabel(StaticSignalOff.Value);                
                UpdateStaticUpperLimitLabel(StaticUpperLimit.Value);
            }
            
            UpdateYAxisMaxLabel(_accelSwitchingIsEnabled? _profile.SpatialYAxisMax : _profile.YAxisMax);
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the layout space, so the other group's controls do not
        /// move. The 0.25 opacity takes effect once a hidden control is shown again without being
        /// enabled.
        /// </summary>
        private void SetEnabled(Control control, bool enabled)
        {
            control.IsEnabled = enabled;
            control.Opacity = enabled ? 1.0 : 0.25;            
            control.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Unit suffix used in every threshold and Y-axis label.
        /// </summary>
        private string Abbreviation()
        {
            if (_accelSwitchingIsEnabled) 
                return "g";
            
            return "µV";
        }
        
        private void YAxisMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) 
        { 
            UpdateYAxisMaxLabel(e.NewValue);
        }

        private void UpdateYAxisMaxLabel(double newValue)
        {
            // Placeholders: {2} is the localized caption, {0} the unit and {1} the value with one
            // decimal. For example, accelerometer 3000 gives "(g): 3.0" and EMG 100 gives "(µV):
            // 100.0".
            YAxisMaxLabel.Content = String.Format("{2} ({0}): {1:0.0}", Abbreviation(), YAxisMaxDisplayValue(newValue), ResourceProvider.Get("ZoomInOut"));
        }

        /// <summary>
        /// Rounds to a whole number first, then scales accelerometer values to g. For example,
        /// 2550.6 becomes 2551, then 2.551, which the label shows as 2.6.
        /// </summary>
        private double YAxisMaxDisplayValue(double newValue)
        {
            double value = Convert.ToInt16(newValue);
            if (_accelSwitchingIsEnabled) value /= 1000.0;
            return value;
        }
        
        private void YAxisMaxPlus_Click(object sender, RoutedEventArgs e) 
        { 
            // One LargeChange per click; RangeBase clamps the result at the slider's Minimum and
            // Maximum.
            YAxisMax.Value = YAxisMax.Value + YAxisMax.LargeChange;
        }
        
        private void YAxisMaxMinus_Click(object sender, RoutedEventArgs e) 
        { 
            YAxisMax.Value = YAxisMax.Value - YAxisMax.LargeChange;
        }

        private void StaticSignalOn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        { 
            UpdateStaticSignalOnLabel(e.NewValue);
        }

        private void UpdateStaticSignalOnLabel(double newValue)
        {
            // Accelerometer values are divided without rounding, while other values round to whole
            // units. For example, 1234 shows as 1.23 g, and 57.6 µV shows as 58.00.
            double displayValue = _accelSwitchingIsEnabled ? newValue / 1000.0 : Convert.ToInt16(newValue);
            StaticSignalOnLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("SignalOn"));
        }

        private void StaticSignalOnPlus_Click(object sender, RoutedEventArgs e)
        { 
            StaticSignalOnPlusAction();
        }

        private void StaticSignalOnMinus_Click(object sender, RoutedEventArgs e)
        { 
            StaticSignalOnMinusAction();
        }

        /// <summary>
        /// Public so that other callers can step the threshold the same way the button does. This
        /// direction needs no check, because raising signal-on cannot break on ≥ off.
        /// </summary>
        public void StaticSignalOnPlusAction()
        {
            StaticSignalOn.Value = StaticSignalOn.Value + StaticSignalOn.LargeChange;
        }

        /// <summary>
        /// Keeps signal-on at or above signal-off. For example, with on 50, off 48 and step 10, the
        /// value drops to 40 and is then raised back to 48.
        /// </summary>
        public void StaticSignalOnMinusAction()
        {
            StaticSignalOn.Value = StaticSignalOn.Value - StaticSignalOn.LargeChange;

            if (StaticSignalOn.Value < StaticSignalOff.Value)
                StaticSignalOn.Value = StaticSignalOff.Value;
        }

        private void StaticUpperLimit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        { 
            UpdateStaticUpperLimitLabel(e.NewValue);
        }

        private void UpdateStaticUpperLimitLabel(double newValue)
        {
            double displayValue = _accelSwitchingIsEnabled ? newValue / 1000.0 : Convert.ToInt16(newValue);

            // If neither flag is set, the label keeps its previous text; if both are set, the
            // SecondSwitch caption is written last and wins.
            if (UpperLimitIsEnabled) 
                StaticUpperLimitLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("UpperLimit"));
        
            if (SecondSwitchIsEnabled)
                StaticUpperLimitLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("SecondSwitch"));
        }

        private void StaticUpperLimitPlus_Click(object sender, RoutedEventArgs e) 
        { 
            StaticUpperLimit.Value = StaticUpperLimit.Value + StaticUpperLimit.LargeChange;
        }
        
        private void StaticUpperLimitMinus_Click(object sender, RoutedEventArgs e) 
        { 
            StaticUpperLimit.Value = StaticUpperLimit.Value - StaticUpperLimit.LargeChange;
        }
        
        private void StaticSignalOff_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) 
        { 
            UpdateStaticSignalOffLabel(e.NewValue);
        }

        private void UpdateStaticSignalOffLabel(double newValue)
        {
            double displayValue = _accelSwitchingIsEnabled ? newValue / 1000.0 : Convert.ToInt16(newValue);
            StaticSignalOffLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("SignalOff"));
        }

        private void StaticSignalOffPlus_Click(object sender, RoutedEventArgs e) 
        { 
            StaticSignalOffPlusAction();
        }
        
        private void StaticSignalOffMinus_Click(object sender, RoutedEventArgs e) 
        { 
            StaticSignalOffMinusAction();
        }

        /// <summary>
        /// Keeps signal-off at or below signal-on. For example, with off 45, on 50 and step 10, the
        /// value rises to 55 and is then lowered to 50.
        /// </summary>
        public void StaticSignalOffPlusAction()
        {
            StaticSignalOff.Value = StaticSignalOff.Value + StaticSignalOff.LargeChange;

            if (StaticSignalOff.Value > StaticSignalOn.Value)
                StaticSignalOff.Value = StaticSignalOn.Value;
        }

        /// <summary>
        /// Lowering signal-off cannot break on ≥ off, so only the slider's own Minimum limits it.
        /// </summary>
        public void StaticSignalOffMinusAction()
        {
            StaticSignalOff.Value = StaticSignalOff.Value - StaticSignalOff.LargeChange;
        }

        private void UpdateDynamicSignalOnLabel(double newValue)
        {
            double displayValue = _accelSwitchingIsEnabled ? newValue / 1000.0 : Convert.ToInt16(newValue);
            DynamicSignalOnLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("SignalOn"));
        }

        private void DynamicSignalOn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) 
        { 
            UpdateDynamicSignalOnLabel(e.NewValue);
        }
        
        private void DynamicSignalOnPlus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicSignalOn.Value = DynamicSignalOn.Value + DynamicSignalOn.LargeChange;
        }
        
        private void DynamicSignalOnMinus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicSignalOn.Value = DynamicSignalOn.Value - DynamicSignalOn.LargeChange;
        }
        
        /// <summary>
        /// These public actions do the same as the button handlers. No cross-check is made, because
        /// the dynamic signal-off is a percentage, not an amplitude.
        /// </summary>
        public void DynamicSignalOnPlusAction()
        {
            DynamicSignalOn.Value = DynamicSignalOn.Value + DynamicSignalOn.LargeChange;
        }
        
        public void DynamicSignalOnMinusAction()
        {
            DynamicSignalOn.Value = DynamicSignalOn.Value - DynamicSignalOn.LargeChange;
        }

        private void UpdateDynamicUpperLimitLabel(double newValue)
        {
            double displayValue = _accelSwitchingIsEnabled ? newValue / 1000.0 : Convert.ToInt16(newValue);

            if (UpperLimitIsEnabled) 
                DynamicUpperLimitLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("UpperLimit"));
        
            if (SecondSwitchIsEnabled)
                DynamicUpperLimitLabel.Content = String.Format("{2} ({0}): {1:0.00}", Abbreviation(), displayValue, ResourceProvider.Get("SecondSwitch"));
        }

        private void DynamicUpperLimit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateDynamicUpperLimitLabel(e.NewValue); 
        }

        private void DynamicUpperLimitPlus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicUpperLimit.Value = DynamicUpperLimit.Value + DynamicUpperLimit.LargeChange;
        }
        
        private void DynamicUpperLimitMinus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicUpperLimit.Value = DynamicUpperLimit.Value - DynamicUpperLimit.LargeChange;
        }
        
        private void DynamicSignalOff_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) 
        {
            UpdateDynamicSignalOffLabel(e.NewValue);             
        }

        private void UpdateDynamicSignalOffLabel(double newValue)
        {
            // The percentage is rounded to a whole number with Convert.ToInt32, so 25.5 shows as
            // 26.
            DynamicSignalOffLabel.Content = String.Format("{1} (%): {0}", Convert.ToInt32(newValue), ResourceProvider.Get("SignalOff"));
        }

        private void DynamicSignalOffPlus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicSignalOffPlusAction();
        }
        
        private void DynamicSignalOffMinus_Click(object sender, RoutedEventArgs e) 
        { 
            DynamicSignalOffMinusAction();
        }

        public void DynamicSignalOffPlusAction()
        {
            DynamicSignalOff.Value = DynamicSignalOff.Value + DynamicSignalOff.LargeChange;
        }

        public void DynamicSignalOffMinusAction()
        {
            DynamicSignalOff.Value = DynamicSignalOff.Value - DynamicSignalOff.LargeChange;
        }

        /// <summary>
        /// Casting MainWindow to MetroWindow throws InvalidCastException if the main window is of
        /// another type. The three format arguments fill the localized text with the EMG word
        /// (empty for accelerometer), a range figure and a unit name, chosen by the current mode.
        /// </summary>
        private async void YAxisMaxInfo_Click(object sender, RoutedEventArgs e)
        {
          await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("ZoomInOut"),    
              String.Format(ResourceProvider.Get("SetsFullScaleRange"),
                  _accelSwitchingIsEnabled? "" : ResourceProvider.Get("EMG"),
                  _accelSwitchingIsEnabled? "3.0" : "100",
                  _accelSwitchingIsEnabled ? ResourceProvider.Get("Gravities") : ResourceProvider.Get("Microvolts")));
        }

        /// <summary>
        /// Same dialog pattern. The EMG word is inserted only when the accelerometer flag is off.
        /// </summary>
        private async void StaticScalingInfo_Click(object sender, RoutedEventArgs e)
        {
          await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("StaticScaling"),
             String.Format(ResourceProvider.Get("StaticScalingPrompt"), 
                 _accelSwitchingIsEnabled? "" : ResourceProvider.Get("EMG")));
 
        }

        /// <summary>
        /// The prompt names either the number of g or the EMG amplitude, matching the unit the
        /// slider currently uses.
        /// </summary>
        private async void StaticSignalOnInfo_Click(object sender, RoutedEventArgs e)
        {
          await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("StaticSignalOnAmplitude"),
             String.Format(ResourceProvider.Get("SetsSignalOnPrompt"),         
                 _accelSwitchingIsEnabled? ResourceProvider.Get("NumberOfGs") : ResourceProvider.Get("EMGAmplitude")));
        }

        private async void StaticSignalOffInfo_Click(object sender, RoutedEventArgs e)
        {
          await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("StaticSignalOffAmplitude"),
             String.Format(ResourceProvider.Get("SetsSignalOffPrompt"),         
                 _accelSwitchingIsEnabled? ResourceProvider.Get("NumberOfGs") : ResourceProvider.Get("EMGAmplitude")));
        }

        private async void DynamicScalingInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("DynamicScaling"),
              String.Format(ResourceProvider.Get("DynamicScalingPrompt"), _accelSwitchingIsEnabled? "" : ResourceProvider.Get("EMG")));
        }

        /// <summary>
        /// The dynamic prompts take no mode-dependent arguments.
        /// </summary>
        private async void DynamicSignalOnInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("DynamicSignalOnAmplitude"), ResourceProvider.Get("DynamicSignalOnPrompt"));
        }

        private async void DynamicSignalOffInfo_Click(object sender, RoutedEventArgs e)
        {
            await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("DynamicSignalOffAmplitude"), ResourceProvider.Get("DynamicSignalOffPrompt"));
        }

        /// <summary>
        /// The scaling buttons step by 1; RangeBase clamps at the slider's limits, and
        /// BuildSettings later stores the value as a byte.
        /// </summary>
        private void XScalingMinus_Click(object sender, RoutedEventArgs e)
        {
            XScaling.Value -= 1.0;
        }

        private void XScalingPlus_Click(object sender, RoutedEventArgs e)
        {
            XScaling.Value += 1.0;
        }

        private void XScaling_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The caption comes from the resource; the value is shown with one decimal.
            XScalingLabel.Content = string.Format("{1}: {0:0.0}", e.NewValue, ResourceProvider.Get("XCoordinateScaling"));
        }

        private void YScalingMinus_Click(object sender, RoutedEventArgs e)
        {
            YScaling.Value -= 1.0;
        }

        private void YScalingPlus_Click(object sender, RoutedEventArgs e)
        {
            YScaling.Value += 1.0;
        }

        private void YScaling_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            YScalingLabel.Content = string.Format("{1}: {0:0.0}", e.NewValue, ResourceProvider.Get("YCoordinateScaling"));
        }

        private void ZScalingMinus_Click(object sender, RoutedEventArgs e)
        {
            ZScaling.Value -= 1.0;
        }

        private void ZScalingPlus_Click(object sender, RoutedEventArgs e)
        {
            ZScaling.Value += 1.0;
        }

        private void ZScaling_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ZScalingLabel.Content = string.Format("{1}: {0:0.0}", e.NewValue, ResourceProvider.Get("ZCoordinateScaling"));
        }

        /// <summary>
        /// Both mode check boxes share this handler. Only a click that leaves Spatial checked
        /// selects SPATIAL. Any other click, including unchecking Spatial, selects OTHER or EMG
        /// depending on OtherSwitchingIsEnabled. The setter then re-syncs both boxes; for example,
        /// unchecking Spatial with OtherSwitchingIsEnabled false checks EMG.
        /// </summary>
        private void SwitchingMode_Click(object sender, RoutedEventArgs e)
        {
            if (sender == cbSpatial && cbSpatial.IsChecked == true)
            {
                GraphSwitchingMode = SwitchingMode.SPATIAL;
            }
            else
            {
                GraphSwitchingMode = OtherSwitchingIsEnabled ? SwitchingMode.OTHER : SwitchingMode.EMG;
            }
        }

        /// <summary>
        /// Writes only the Y-axis field for the active mode, so the other mode's stored maximum
        /// keeps its previous value. The (bool) cast throws if VisualSignal is indeterminate.
        /// </summary>
        private void UpdatePreferences(Preferences preferences)
        {
            preferences.VisualSignal = (bool)VisualSignal.IsChecked;

            if (_accelSwitchingIsEnabled)  
                preferences.SpatialYAxisMax = Convert.ToInt16(YAxisMax.Value);
            else                           
                preferences.YAxisMax = Convert.ToInt16(YAxisMax.Value);
        }
    }
}
