/*
 * Drives a beta-features page that shows three checkbox options and, when logging is on, a debug
 * view of NeuroNode profile settings. InitPage must run first, after Connection and
 * NeuroNodeProfileDao are assigned. It queries the firmware series and advanced-switching support,
 * stores them in fields that ProfileToText and the test button later read, and sets up the
 * checkboxes from saved settings. ProfileToText turns a profile into either a column of setting
 * names annotated with device command strings (mode 0) or a column of the profile's values (mode
 * 1). The test button asks NeuroNodeService to read settings, waits, then reloads the working-copy
 * profile from the DAO and shows its values, and SaveSettings writes the checkbox states back to
 * application settings.
 */
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LanguageResources = NeuroNodeController.Localization.Resources;

namespace NeuroNodeController.UI.UserControls
{
    public partial class BetaFeatures : UserControl
    {
        private NeuroNodeController.UI.Models.ProfileState _profileState;
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }
        public INeuroNodeService NeuroNodeService { get; set; }
        private NeuroNodeProfile _currentProfile { get; set; }
        /// <summary>
        /// Cached by InitPage; ProfileToText prints it as the first line in value mode.
        /// </summary>
        private FirmwareVersionSeries _firmwareVersionSeries { get; set; }
        /// <summary>
        /// Cached by InitPage; it decides which command annotations ProfileToText writes and
        /// whether the test button also reads advanced settings. It stays false until InitPage
        /// runs.
        /// </summary>
        private bool _firmwareSupportsAdvancedSwitching { get; set; }

        public NeuroNodeProfile CurrentProfile
        {
            get { return _currentProfile; }
            set
            {
                _currentProfile = value;
                OnPropertyChanged("CurrentProfile");
            }
        }

        public NeuroNodeController.UI.Models.ProfileState ProfileState
        {
            get { return _profileState; }
            set
            {
                _profileState = value;
                OnPropertyChanged("ProfileState");
            }
        }

        public NeuroNodeInfo _neuroNodeInfo = new NeuroNodeInfo();

        public BetaFeatures()
        {
            InitializeComponent();
        }

        public void InitPage()
        {
            // Retrieve Advanced Switching Parameters
            _firmwareVersionSeries = Connection.RetrieveFirmwareVersionSeries();
            // Both values are cached because ProfileToText and TestSaveButton_Click read these
            // fields instead of asking the connection again, so InitPage must come before them.
            _firmwareSupportsAdvancedSwitching = Connection.SupportsAdvancedSwitching();

            // Set Autocalibration
            ChkAutocalibration.IsChecked = Properties.Settings.Default.AutocalibationEnabled;

            // Set Advanced Switching Setting
            if (_firmwareSupportsAdvancedSwitching)
            {
                // When supported, the label and checkbox are enabled and restored from the saved
                // setting; otherwise they are disabled and the box is forced unchecked, so a later
                // SaveSettings stores false for it.
                LblAdvancedSwitching.IsEnabled = true;
                ChkAdvancedSwitching.IsEnabled = true;
                ChkAdvancedSwitching.IsChecked = Properties.Settings.Default.AdvancedSwitchingEnabled;
            }
            else
            {
                LblAdvancedSwitching.IsEnabled = false;
                ChkAdvancedSwitching.IsEnabled = false;
                ChkAdvancedSwitching.IsChecked = false;
            }

            // Set Autocalibration Setting
            ChkAutocalibration.IsEnabled = true;
            ChkAutocalibration.IsChecked = Properties.Settings.Default.AutocalibationEnabled;

            // Set Multiple Controllers Setting
            ChkMultipleControllers.IsChecked = false;
            // After InitPage this box is unchecked and disabled, so SaveSettings writes false for
            // it.
            LblMultipleControllers.IsEnabled = false;
            ChkMultipleControllers.IsEnabled = false;


            // Any log level other than the exact string "None" turns on the profile debug panel;
            // the string comparison is case-sensitive.
            if (Properties.Settings.Default.LogLevel != "None")
            {
                ProfileDebug.Visibility = Visibility.Visible;
                // Fetches the full settings profile for the connection's firmware series; mode 0
                // of this one profile fills the names box and mode 1 fills the values box.
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                TextSettings.Text = ProfileToText(profile, 0);
                TextCurrentProfile.Text = ProfileToText(profile, 1);
                // Resets the test area: progress hidden, start button shown and the
                // working-profile box cleared until the test button fills it.
                ProgressMessage.Visibility = Visibility.Hidden;
                StartButton.Visibility = Visibility.Visible;
                WorkingProfile.Text = string.Empty;
            }
            else
            {
                ProfileDebug.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds a newline-separated text block from a profile. returnType 0 gives one setting
        /// name per line, some followed by a command label and a hex string, and which annotation
        /// appears depends on the profile flags and on _firmwareSupportsAdvancedSwitching, so
        /// InitPage must have set that field. returnType 1 gives the firmware series, a
        /// profile-type line, then one value per setting, and any other returnType returns an empty
        /// string.
        /// </summary>
        private string ProfileToText(NeuroNodeProfile profile, int returnType)
        {
            StringBuilder builder = new StringBuilder();
            switch (returnType)
            {
                case 0:
                    {
                        builder.AppendLine("Firmware Type");
                        builder.AppendLine("Profile Type");
                        // AccelSwitching picks which of two command annotations follows the Accel
                        // Switching name.
                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("Accel Switching (POT){504F540D}, (1ACC){314143430D}");
                        }
                        else
                        {
                            builder.AppendLine("Accel Switching (POP){504F500D}, (0ACC){304143430D}");
                        }

                        builder.AppendLine("Activity");

                        if (_firmwareSupportsAdvancedSwitching)
                        {
                            // Only AdvancedSwitch values 0, 1, 3 and 4 write a line here; any
                            // other value appends nothing, so the row is left out of the block.
                            switch (profile.AdvancedSwitch)
                            {
                                case 0:
                                    builder.AppendLine("AdvancedSwitch (PSLP){50534C505700000D}");
                                    break;
                                case 1:
                                    builder.AppendLine("AdvancedSwitch (PSLP){50534C505700010D}");
                                    break;
                                case 3:
                                    builder.AppendLine("AdvancedSwitch (PSLP){50534C505700030D}");
                                    break;
                                case 4:
                                    builder.AppendLine("AdvancedSwitch (PSLP){50534C505700040D}");
                                    break;
                            }
                        }
                        else
                        {
                            // Without advanced switching support the name is listed bare.
                            builder.AppendLine("AdvancedSwitch");
                        }

                        builder.AppendLine("AudioSignal");
                        if (profile.AutoBaseline)
                        {
                            builder.AppendLine("AutoBaseline (PRZ1){50525A310D}");
                        }
                        else
                        {
                            builder.AppendLine("AutoBaseline (PRZ0){50525A300D}");
                        }
                        builder.AppendLine("Culture");
                        builder.AppendLine("DeltaActivity");
                        // The threshold command annotation sits on DynamicAccelThreshold when
                        // AccelSwitching is true and on DynamicThreshold when it is false; the
                        // static threshold and signal-off rows below follow the same split.
                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("DynamicAccelThreshold (PGNTAD){50474E544144-val-0D}");
                        }
                        else
                        {
                            builder.AppendLine("DynamicAccelThreshold");
                        }

                        // Of the four upper-limit rows (DynamicAccel, Dynamic, StaticAccel,
                        // Static), only the one matching the profile's AccelSwitching and
                        // DynamicScaling pair carries the upper-limit command, and only when
                        // advanced switching is supported and AdvancedSwitch is 3 or 4. For
                        // example, AccelSwitching true, DynamicScaling false and AdvancedSwitch 4
                        // annotates StaticAccelUpperLimit alone.
                        if (_firmwareSupportsAdvancedSwitching && profile.AccelSwitching && profile.DynamicScaling)
                        {
                            if (profile.AdvancedSwitch == 3 || profile.AdvancedSwitch == 4)
                            {
                                builder.AppendLine("DynamicAccelUpperLimit (PGNTAU){50474E544155-val-0D}");
                            }
                            else
                            {
                                builder.AppendLine("DynamicAccelUpperLimit");
                            }
                        }
                        else
                        {
                            builder.AppendLine("DynamicAccelUpperLimit");
                        }

                        if (profile.DynamicScaling)
                        {
                            builder.AppendLine("DynamicScaling (PSF1){505346310D}");
                        }
                        else
                        {
                            builder.AppendLine("DynamicScaling (PSF0){505346300D}");
                        }

                        builder.AppendLine("DynamicScalingWindow (PGNTWD){50474E545744-val-0D})");
                        builder.AppendLine("DynamicSignalOff (PGNTSOD){50474E54534F44-val-0D}");
                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("DynamicThreshold");
                        }
                        else
                        {
                            builder.AppendLine("DynamicThreshold (PGNTAD){50474E544144-val-0D}");
                        }

                        if (_firmwareSupportsAdvancedSwitching && (!profile.AccelSwitching && profile.DynamicScaling))
                        {
                            if (profile.AdvancedSwitch == 3 || profile.AdvancedSwitch == 4)
                            {
                                builder.AppendLine("DynamicUpperLimit (PGNTAU){50474E544155-val-0D}");
                            }
                            else
                            {
                                builder.AppendLine("DynamicUpperLimit");
                            }
                        }
                        else
                        {
                            builder.AppendLine("DynamicUpperLimit");
                        }

                        builder.AppendLine("HIDKey (PHIDW){5048494457-val-0D}");
                        builder.AppendLine("IgnoreRepeat (PSDB){50534442-val-0D}");
                        builder.AppendLine("KeypressDelay (PSLPFW){50534C504657-val-0D}");

                        // With advanced switching support LongPress is listed bare; otherwise its
                        // annotation follows profile.LongPress.
                        if (_firmwareSupportsAdvancedSwitching)
                        {
                            builder.AppendLine("LongPress");
                        }
                        else
                        {
                            if (profile.LongPress)
                            {
                                builder.AppendLine("LongPress (PSLP){50534C505700010D}");
                            }
                            else
                            {
                                builder.AppendLine("LongPress (PSLP){50534C505700000D}");
                            }
                        }

                        builder.AppendLine("Mode");
                        builder.AppendLine("SampleRate");

                        if (_firmwareSupportsAdvancedSwitching)
                        {
                            // SecondHIDKey is annotated only when advanced switching is supported
                            // and AdvancedSwitch equals 4.
                            if (profile.AdvancedSwitch == 4)
                            {
                                builder.AppendLine("SecondHIDKey (PHIDWU){5048494457-val-0D}");
                            }
                            else
                            {
                                builder.AppendLine("SecondHIDKey");
                            }
                        }
                        else
                        {
                            builder.AppendLine("SecondHIDKey");
                        }

                        builder.AppendLine("Sensitivity (PGNAGS){50474E414753-val-0D}");
                        builder.AppendLine("ShakeToWake (PGNAW) {50474E4157-val1-val2-0D}");
                        builder.AppendLine("ShowX");
                        builder.AppendLine("ShowY");
                        builder.AppendLine("ShowZ");

                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("SpatialYAxisMax");
                        }
                        else
                        {
                            builder.AppendLine("SpatialYAxisMax");
                        }

                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("StaticAccelSignalOff (PGNTSO){ 50474E54534F-val-0D}");
                        }
                        else
                        {
                            builder.AppendLine("StaticAccelSignalOff");
                        }

                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("StaticAccelThreshold (PGNTA){ 50474E5441-val-0D}");
                        }
                        else
                        {
                            builder.AppendLine("StaticAccelThreshold");
                        }

                        if (_firmwareSupportsAdvancedSwitching && profile.AccelSwitching && !profile.DynamicScaling)
                        {
                            if (profile.AdvancedSwitch == 3 || profile.AdvancedSwitch == 4)
                            {
                                builder.AppendLine("StaticAccelUpperLimit (PGNTAU){50474E544155-val-0D}");
                            }
                            else
                            {
                                builder.AppendLine("StaticAccelUpperLimit");
                            }
                        }
                        else
                        {
                            builder.AppendLine("StaticAccelUpperLimit");
                        }

                        // As with the accel rows above, the non-accel static rows carry their
                        // command only when AccelSwitching is false.
                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("StaticSignalOff");
                        }
                        else
                        {
                            builder.AppendLine("StaticSignalOff (PGNTSO){50474E54534F-val-0D}");
                        }

                        if (profile.AccelSwitching)
                        {
                            builder.AppendLine("StaticThreshold");
                        }
                        else
                        {
                            builder.AppendLine("StaticThreshold (PGNTA){50474E5441-val-0D}");
                        }

                        builder.AppendLine("SwitchTracing");

                        if (_firmwareSupportsAdvancedSwitching && (!profile.AccelSwitching && !profile.DynamicScaling))
                        {
                            if (profile.AdvancedSwitch == 3 || profile.AdvancedSwitch == 4)
                            {
                                builder.AppendLine("StaticUpperLimit (PGNTAU){50474E544155-val-0D}");
                            }
                            else
                            {
                                builder.AppendLine("StaticUpperLimit");
                            }
                        }
                        else
                        {
                            builder.AppendLine("StaticUpperLimit");
                        }

                        builder.AppendLine("VisualSignal");
                        builder.AppendLine("XScaling (PGNASFW){50474E41534657-xval-yval-zval-0D}");
                        builder.AppendLine("YAxisMax");
                        builder.AppendLine("YScaling (PGNASFW){50474E41534657-xval-yval-zval-0D}");
                        builder.AppendLine("ZScaling (PGNASFW){50474E41534657-xval-yval-zval-0D}");

                        return builder.ToString();
                    }
                case 1:
                    {
                        // Value mode starts with the cached firmware series from InitPage rather
                        // than anything stored in the profile.
                        builder.AppendLine($"{_firmwareVersionSeries}");
                        // The type line joins two words, for example AccelSwitching true and
                        // DynamicScaling false gives "Spatial Static"; Append followed by
                        // AppendLine keeps them on one line.
                        if (profile.AccelSwitching)
                        {
                            builder.Append("Spatial");
                        }
                        else
                        {
                            builder.Append("EMG");
                        }

                        if (profile.DynamicScaling)
                        {
                            builder.AppendLine(" Dynamic");
                        }
                        else
                        {
                            builder.AppendLine(" Static");
                        }

                        // Each remaining value is written in its default string form, so a bool
                        // appears as True or False.
                        builder.AppendLine($"{profile.AccelSwitching}");
                        builder.AppendLine($"{profile.Activity}");
                        builder.AppendLine($"{profile.AdvancedSwitch}");
                        builder.AppendLine($"{profile.AudioSignal}");
                        builder.AppendLine($"{profile.AutoBaseline}");
                        builder.AppendLine($"{profile.DeltaActivity}");
                        builder.AppendLine($"{profile.DynamicAccelThreshold}");

                        builder.AppendLine($"{profile.DynamicAccelUpperLimit}");


                        builder.AppendLine($"{profile.DynamicScaling}");
                        builder.AppendLine($"{profile.DynamicScalingWindow}");
                        builder.AppendLine($"{profile.DynamicSignalOff}");
                        builder.AppendLine($"{profile.DynamicThreshold}");
                        builder.AppendLine($"{profile.DynamicUpperLimit}");
                        builder.AppendLine($"{profile.HIDKey}");
                        builder.AppendLine($"{profile.IgnoreRepeat}");
                        builder.AppendLine($"{profile.KeypressDelay}");
                        builder.AppendLine($"{profile.LongPress}");
                        builder.AppendLine($"{profile.Mode}");
                        builder.AppendLine($"{profile.SampleRate}");
                        builder.AppendLine($"{profile.SecondHIDKey}");
                        builder.AppendLine($"{profile.Sensitivity}");
                        builder.AppendLine($"{profile.ShakeToWake}");
                        builder.AppendLine($"{profile.ShowX}");
                        builder.AppendLine($"{profile.ShowY}");
                        builder.AppendLine($"{profile.ShowZ}");
                        builder.AppendLine($"{profile.SpatialYAxisMax}");
                        builder.AppendLine($"{profile.StaticAccelSignalOff}");
                        builder.AppendLine($"{profile.StaticAccelThreshold}");

                        builder.AppendLine($"{profile.StaticAccelUpperLimit}");


                        builder.AppendLine($"{profile.StaticSignalOff}");
                        builder.AppendLine($"{profile.StaticThreshold}");
                        builder.AppendLine($"{profile.SwitchTracing}");
                        builder.AppendLine($"{profile.StaticUpperLimit}");
                        builder.AppendLine($"{profile.VisualSignal}");
                        builder.AppendLine($"{profile.XScaling}");
                        builder.AppendLine($"{profile.YAxisMax}");
                        builder.AppendLine($"{profile.YScaling}");
                        builder.AppendLine($"{profile.ZScaling}");

                        return builder.ToString();
                    }
                // Unknown modes produce an empty string.
                default:
                    return builder.ToString();
            }
        }

        private async void TestSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Update UI Components
            ProgressMessage.Visibility = Visibility.Visible;
            // Swaps the start button for the progress message, so the hidden button cannot start a
            // second run while this one is pending.
            StartButton.Visibility = Visibility.Hidden;

            // Initiate all NeuroNode profile settings based on the profile values, stored memory by the machine.
            NeuroNodeService.ReadSettings();
            // Advanced settings are requested only when InitPage found firmware support.
            if (_firmwareSupportsAdvancedSwitching) { NeuroNodeService.ReadAdvancedSettings(); }

            // Wait for items to settle
            await System.Threading.Tasks.Task.Delay(5000);

            // Read in the profiles
            var profiles = NeuroNodeProfileDao.RetrieveProfileList();
            // After a fixed five-second wait the working copy is looked up by Id. profiles?.
            // leaves index null when the DAO returns null, and FindIndex gives -1 when no profile
            // matches; both cases skip the update and leave WorkingProfile unchanged.
            var index = profiles?.FindIndex(x => x.Id == Constants.WorkingCopyId);

            if (index is not null)
            {
                if (index >= 0)
                {
                    // Shows the working copy in value mode, the same layout as the current-profile
                    // box.
                    WorkingProfile.Text = ProfileToText(profiles[index.Value], 1);
                }
            }

            // Restores the start button whether or not a working copy was found.
            ProgressMessage.Visibility = Visibility.Hidden;
            StartButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the three checkbox states into the application settings and persists them with
        /// Save. Each IsChecked is a nullable bool, and .Value throws InvalidOperationException if
        /// a box is indeterminate.
        /// </summary>
        public void SaveSettings()
        {
            // Set Advanced Switching Setting
            Properties.Settings.Default.AutocalibationEnabled = ChkAutocalibration.IsChecked.Value;
            Properties.Settings.Default.AdvancedSwitchingEnabled = ChkAdvancedSwitching.IsChecked.Value;
            Properties.Settings.Default.MultipleControllersEnabled = ChkMultipleControllers.IsChecked.Value;
            Properties.Settings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for CurrentProfile and ProfileState; a null name means all
        /// properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
