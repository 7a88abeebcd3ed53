/*
 * Hosts the application's screens in one window and switches between them by toggling their
 * visibility. It also tracks whether the active device profile matches a stored profile. The
 * constructor hands the shared connection, services and data-access objects to each screen and
 * subscribes to their events. When the connection reports a link, OnConnected moves from the
 * connect screen to the graph screen. On the first link it also asks the user to pick a profile.
 * ProfileState (None, Device, Clean, Dirty) is the shared state most handlers read. Dirty makes
 * settings screens initialize with true, clears the profile label, and triggers a save prompt
 * before switching profiles, resetting Bluetooth or closing. The footer Ok and Cancel buttons are
 * shared, so their handlers route by whichever editing screen is currently visible.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.UI.Windows;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using NeuroNodeController.UI.EventArgs;
using NeuroNodeController.Localization.Extensions;
using NeuroNodeController.UI.Models;
using NeuroNodeController.UI.Navigation;
using NeuroNodeController.UI.Properties;
using NeuroNodeController.UI.UserControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFLocalizeExtension.Engine;
using MessageBox = System.Windows.MessageBox;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using NeuroNodeController.Bluetooth.Interfaces;

namespace NeuroNodeController.UI.Windows
{    
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every screen that talks to the device. Its ConnectionStatusChanged and
        /// SaveSignalFeedFailed events drive reconnection and error messages in this window.
        /// </summary>
        private readonly INeuroNodeConnection Connection;
        private readonly INeuroNodeService NeuroNodeService;
        private readonly INeuroNodeInfoService NeuroNodeInfoService;
        private readonly INeuroNodeInfoDao NeuroNodeInfoDao;
        private readonly INeuroNodeProfileDao NeuroNodeProfileDao;
        private readonly NavigationService navigationService;
        private readonly IAppConfiguration AppConfiguration;
        /// <summary>
        /// The profile most recently loaded or saved. It is set at startup, on profile selection,
        /// after a save, and reloaded as the working copy whenever edits make the state Dirty.
        /// OnConnected resends it to the device on reconnects, and the beta features screen
        /// receives it.
        /// </summary>
        private NeuroNodeProfile _profile;
        /// <summary>
        /// Backing field for ProfileState. It is only notified through the property setter, so
        /// assign the property, not this field, when bindings must update.
        /// </summary>
        private ProfileState _profileState;
        /// <summary>
        /// Public backing field of LanguageCode. Writing it directly skips the PropertyChanged
        /// notification.
        /// </summary>
        public String _languagecode;
        /// <summary>
        /// Decides how settings screens are initialized and whether unsaved-change prompts appear.
        /// Every handler that applies edits replaces it with the value returned by the editing
        /// screen's UpdateSettings.
        /// </summary>
        public ProfileState ProfileState
        {
            get
            {
                return _profileState;
            }
            set
            {
                _profileState = value;
                OnPropertyChanged("ProfileState");
            }
        }

        /// <summary>
        /// Filled once in Init from the executable's product version. It is used in the main title
        /// and shown on the about screen; it raises no change notification.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Holds the two-letter language of the localization culture read in the constructor. The
        /// setter notifies bindings.
        /// </summary>
        public string LanguageCode
        {
            get
            {
                return _languagecode;
            }
            set
            {
                _languagecode = value;
                OnPropertyChanged("LanguageCode");
            }
        }

        /// <summary>
        /// True until the first OnConnected call finishes. On the first link, the user is asked to
        /// pick a profile. On later links, the current _profile is resent to the device instead.
        /// </summary>
        private bool _firstConnection;

        public MainWindow(NavigationService navigationService,
            INeuroNodeService neuroNodeService,
            INeuroNodeInfoService neuroNodeInfoService,
            INeuroNodeInfoDao neuroNodeInfoDao,
            INeuroNodeProfileDao neuroNodeProfileDao,
            INeuroNodeConnection connection,
            IAppConfiguration appConfiguration
            )
        {
            // Runs before any other setup so the persisted settings, including LicenseAccepted
            // read in Init, are already migrated when the window starts. The returned flag is
            // ignored here.
            CheckForUpgrade();
            _firstConnection = true;
            Connection = connection;
            // A null localization culture yields an empty language code instead of an exception.
            LanguageCode = LocalizeDictionary.Instance.Culture == null ? string.Empty : LocalizeDictionary.Instance.Culture.TwoLetterISOLanguageName;
            this.navigationService = navigationService;
            NeuroNodeService = neuroNodeService;
            NeuroNodeInfoService = neuroNodeInfoService;
            NeuroNodeInfoDao = neuroNodeInfoDao;
            NeuroNodeProfileDao = neuroNodeProfileDao;
            AppConfiguration = appConfiguration;
            // InitializeComponent must run before Init, because Init touches the named screens and
            // labels it creates. Those screens use the services assigned just above.
            InitializeComponent();
            Init();
            // Removing the handler before adding it keeps exactly one subscription. This pattern
            // is repeated for every event wired in Init.
            StateChanged -= OnStateChanged;
            StateChanged += OnStateChanged;
        }
        /// <summary>
        /// Uses ApplicationSettingsBase.Upgrade to carry settings over from a previous installed
        /// version. CallUpgrade is then cleared and saved, so later starts skip the upgrade and
        /// return false. It returns true only on the start that performed the upgrade.
        /// </summary>
        public bool CheckForUpgrade()
        {
            if (Settings.Default.CallUpgrade)
            {
                Settings.Default.Upgrade();
                Settings.Default.CallUpgrade = false;
                Settings.Default.Save();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Minimizing pauses the graph and sends STOP_FEED. Restoring or maximizing, or any other
        /// non-minimized state change, calls Play.
        /// </summary>
        private void OnStateChanged(object sender, System.EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {                
                GraphScreen.Pause(Command.STOP_FEED);
            }
            else
            {
                GraphScreen.Play();
            }
        }           
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given. The setters in
        /// this class pass their property names explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Wires the screens together once at startup. Each screen receives the services it uses
        /// through properties, and its events are routed to handlers in this window.
        /// </summary>
        protected void Init()
        {
            Log.Information("Starting NeuronodeController.UI application");

            Version = BuildVersion();
            // The license overlay stays visible until AcceptButton_Click saves LicenseAccepted as
            // true.
            LicenseAgreement.Visibility = Settings.Default.LicenseAccepted ? Visibility.Hidden : Visibility.Visible;

            Connection.ConnectionStatusChanged -= OnConnectionStatusChanged;
            Connection.ConnectionStatusChanged += OnConnectionStatusChanged;
            Connection.SaveSignalFeedFailed -= OnSaveSignalFeedFailed;
            Connection.SaveSignalFeedFailed += OnSaveSignalFeedFailed;
            ConnectScreen.Connection = Connection;

            GraphScreen.NeuroNodeInfoService = NeuroNodeInfoService;
            GraphScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
            GraphScreen.Connection = Connection;
            GraphScreen.NeuroNodeService = NeuroNodeService;
            
            GraphScreen.OnChartTabSelection -= Chart_TabSelection;
            GraphScreen.OnChartTabSelection += Chart_TabSelection;
            GraphScreen.OnGraphSettingsSaved -= GraphScreen_OnGraphSettingsSaved;
            GraphScreen.OnGraphSettingsSaved += GraphScreen_OnGraphSettingsSaved;
            GraphScreen.OnAutoBaselineReset -= GraphScreen_OnAutoBaselineReset;
            GraphScreen.OnAutoBaselineReset += GraphScreen_OnAutoBaselineReset;
            GraphScreen.SignalLost -= OnGraphSignalLost;
            GraphScreen.SignalLost += OnGraphSignalLost;
            CalibrateScreen.CalibrationSuccess -= OnCalibrationSuccess;
            CalibrateScreen.CalibrationSuccess += OnCalibrationSuccess;
            CalibrateScreen.CalibrationFailed -= OnCalibrationFailed;
            CalibrateScreen.CalibrationFailed += OnCalibrationFailed;

            ProfileScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;

            AboutScreen.Connection = Connection;
            AboutScreen.Version = Version;

            MenuScreen.OnMainMenuSelection -= MainMenu_MainMenuSelection;
            MenuScreen.OnMainMenuSelection += MainMenu_MainMenuSelection;

            SettingsScreen.NeuroNodeService = NeuroNodeService;
            SettingsScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
            SettingsScreen.Connection = Connection;
            SettingsScreen.InitSettings(false);

            CommandsScreen.Connection = Connection;
            CommandsScreen.NeuroNodeService = NeuroNodeService;

            PinScreen.Cancel -= OnPinScreenCancel;
            PinScreen.Cancel += OnPinScreenCancel;
            PinScreen.PinAccepted -= OnPinScreenPinAccepted;
            PinScreen.PinAccepted += OnPinScreenPinAccepted;
            PinScreen.PinRejected -= OnPinScreenPinRejected;
            PinScreen.PinRejected += OnPinScreenPinRejected;

            AdvancedMenuScreen.Connection = Connection;            
            AdvancedMenuScreen.OnAdvancedMenuSelection -= OnAdvancedMenuSelection;
            AdvancedMenuScreen.OnAdvancedMenuSelection += OnAdvancedMenuSelection;

            AccelSettingsScreen.NeuroNodeService = NeuroNodeService;
            AccelSettingsScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
            AccelSettingsScreen.Connection = Connection;

            CalibrateScreen.Connection = Connection;
            CalibrateScreen.NeuroNodeService = NeuroNodeService;
            CalibrateScreen.NeuroNodeInfoService = NeuroNodeInfoService;

            BetaFeatures.Connection = Connection;
            BetaFeatures.NeuroNodeProfileDao = NeuroNodeProfileDao;
            BetaFeatures.NeuroNodeService = NeuroNodeService;            

            // The graph screen gets back references to this window and the settings screen so it
            // can reach them directly.
            GraphScreen.MainWindow = this;
            GraphScreen.SettingsScreen = SettingsScreen;

            // Loads the stored settings for the connected firmware series, if one can be read. If
            // retrieval throws, _profile stays null, ProfileState keeps its default value, and the
            // profile label is blanked.
            try
            {
                _profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                ProfileState = ProfileState.None;                
            }
            catch(Exception)
            {
                ProfileName.Content = string.Empty;
            }            
        }

        /// <summary>
        /// Each render pass of the window resets the title to the product name plus version. This
        /// replaces any screen-specific title that was set earlier.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            ScreenTitle.Content = MainScreenTitle(Version);
        }

        /// <summary>
        /// Raised by the graph screen when the signal drops. The link is closed first, then the
        /// lost-connection handling runs synchronously on the UI thread, because it touches
        /// controls.
        /// </summary>
        private void OnGraphSignalLost(object sender, System.EventArgs e)
        {
            Log.Debug("OnGraphSignalLost");
            Connection.Disconnect();            
            Dispatcher.Invoke(() => OnConnectionLost());
        }

        /// <summary>
        /// The Ok button on the calibrate screen starts disabled, and only a successful calibration
        /// enables it. Both handlers marshal to the UI thread because they update a control.
        /// </summary>
        private void OnCalibrationSuccess(object sender, System.EventArgs e)
        {            
            Dispatcher.Invoke(() => OkButton.IsEnabled = true);
        }

        private void OnCalibrationFailed(object sender, System.EventArgs e)
        {
            Dispatcher.Invoke(() => OkButton.IsEnabled = false);
        }

        /// <summary>
        /// async void is required for an event handler. InvokeAsync moves the visibility changes
        /// onto the dispatcher thread, since the connection may raise this event from another
        /// thread.
        /// </summary>
        private async void OnConnectionStatusChanged(object sender, Bluetooth.EventArgs.ConnectionStatusChangedEventArgs args)
        {
            Log.Debug("OnConnectionStatusChanged, connected: " + args.IsConnected.ToString());
            await this.Dispatcher.InvokeAsync(() => {
                if(args.IsConnected)
                {
                    OnConnected(args.NeuroNodeName);
                }
                else
                {
                    OnConnectionLost();
                }
            });
        }

        /// <summary>
        /// Dispatcher.Invoke with an async lambda returns the lambda's Task, which is awaited so
        /// the message is shown on the UI thread.
        /// </summary>
        private async void OnSaveSignalFeedFailed(object sender, Bluetooth.EventArgs.SaveSignalFeedFailedEventArgs args)
        {
            await this.Dispatcher.Invoke(async () =>
            {
                await this.ShowMessageAsync(ResourceProvider.Get("TelemetrySaveFail"), args.Message);
            });
        }

        /// <summary>
        /// Handles a successful link. The full setup runs only when the connect screen is visible.
        /// If the graph is already showing, the feed is simply resumed. The first-connection
        /// profile prompt and the firmware notices apply in either case.
        /// </summary>
        private void OnConnected(string neuroNodeName)
        {
            if (ConnectScreen.IsVisible)
            {
                ConnectScreen.Visibility = Visibility.Hidden;
                // Asks the device for its current settings before the graph screen is shown.
                NeuroNodeService.ReadSettings();
                if (_firstConnection)
                {
                    // On the first link, a working-copy entry in the stored profile list becomes
                    // the current profile, marked Device. For example, a list [A(1), working copy]
                    // gives index 1, so the working copy's name and WorkingCopyId are made
                    // current. A null list makes index null, so this step is skipped.
                    var list = NeuroNodeProfileDao.RetrieveProfileList();
                    var index = list?.FindIndex(x => x.Id == Constants.WorkingCopyId);
                    if(index.HasValue && index >= 0)
                    {
                        ProfileState = ProfileState.Device;
                        _profile = NeuroNodeProfileDao.SetCurrentProfile(new KeyValuePair<string,int>(list[index.Value].Name, Constants.WorkingCopyId));
                        GraphScreen.CurrentProfileState = ProfileState;
                    }                    
                }
                ShowGraphScreen();                
                
                // The stored device name is rewritten when the reported name differs. A null name
                // is also written.
                if (neuroNodeName == null || !neuroNodeName.Equals(NeuroNodeInfoDao.RetrieveName())) {
                    NeuroNodeInfoDao.UpdateName(neuroNodeName);
                }

                // Only on reconnects: the menu is refreshed and the settings in _profile are
                // pushed back to the device, so it matches what the application holds.
                if(!_firstConnection)
                {                 
                    AdvancedMenuScreen.RefreshMenuOptions();
                    NeuroNodeService.SendAllSettings(_profile);
                }                

                ConnectScreen.OnConnected();
                GraphScreen.Play();
            }
            else if(GraphScreen.IsVisible)
            {
                GraphScreen.Play();
            }

            // The profile dialog is modal. The feed is stopped while it is open, and Play runs
            // only after the user closes it.
            if (_firstConnection)
            {                
                GraphScreen.Pause(Command.STOP_FEED);
                ShowSelectProfileDialog();
                GraphScreen.Play();
            }

            // Cleared after the checks above, so every later link takes the reconnect path.
            _firstConnection = false;

            // The settings screen is re-initialized with true only when ProfileState is Dirty.
            // Every other place that initializes SettingsScreen uses the same rule.
            if(ProfileState == ProfileState.Dirty)
            {
                SettingsScreen.InitSettings(true);
            }
            else
            {
                SettingsScreen.InitSettings(false);                
            }

            // The two firmware flags are checked independently. Each one that is set queues its
            // own informational message on the dispatcher without blocking this method.
            if (Connection.NeuroNodeInfo.FirmwareOlderThanApp)
            {
                Dispatcher.Invoke(async () =>
                {
                    await this.ShowMessageAsync(ResourceProvider.Get("FirmwareVersionInfo"), ResourceProvider.Get("FirmwareOlderThanApp"));
                });
            }
            if (Connection.NeuroNodeInfo.FirmwareNewerThanApp)
            {
                Dispatcher.Invoke(async () =>
                {
                    await this.ShowMessageAsync(ResourceProvider.Get("FirmwareVersionInfo"), ResourceProvider.Get("FirmwareNewerThanApp"));
                });
            }
        }

        /// <summary>
        /// Lets the user choose which stored profile to apply after the first connection. The
        /// working copy is kept out of the list and remembered as the fallback for a cancelled
        /// dialog. If the list has no working copy, the fallback stays the default pair: null name
        /// and id 0.
        /// </summary>
        private void ShowSelectProfileDialog()
        {
            KeyValuePair<string, int> factory = new KeyValuePair<string, int>();

            try
            {
                var dialog = new SelectProfileDialog();
                dialog.Owner = Application.Current.MainWindow;
                if (dialog.ProfileList != null)
                {
                    dialog.ProfileList.Clear();
                }
                else
                {
                    dialog.ProfileList = new ObservableCollection<KeyValuePair<string, int>>();
                }

                var profiles = NeuroNodeProfileDao.RetrieveProfileList();
                // The last used profile is preselected when it appears in the list. Because the
                // working copy is skipped before this check, it is never preselected.
                var lastUsedProfileId = NeuroNodeProfileDao.GetLastUsedProfileId();                
                foreach (var profile in profiles)
                {
                    var item = new KeyValuePair<string, int>(profile.Name, profile.Id);

                    if (profile.Id == Constants.WorkingCopyId)
                    {
                        factory = item;
                        continue;
                    }

                    dialog.ProfileList.Add(item);
                    if (profile.Id == lastUsedProfileId)
                    {
                        dialog.SelectedProfile = item;
                    }
                }

                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Start();
                timer.Tick += (sender, args) =>
                {
                    timer.Stop();
                };

                // ShowDialog returns a nullable bool, and only an explicit true counts as a
                // choice. False or null take the fallback branch.
                if (dialog.ShowDialog() == true)
                {
                    // The chosen stored profile becomes current and is marked Clean. All its
                    // settings are sent, the mode is read back, and the graph screen gets the new
                    // name and state.
                    var profile = NeuroNodeProfileDao.SetCurrentProfile(dialog.SelectedProfile);
                    ProfileName.Content = dialog.SelectedProfile.Key;
                    ProfileState = ProfileState.Clean;

                    NeuroNodeService.SendAllSettings(profile);
                    NeuroNodeService.ReadMode();
                    GraphScreen.CurrentProfileState = ProfileState;
                    GraphScreen.CurrentProfile = dialog.SelectedProfile.Key;
                }
                else
                {
                    // Cancelling applies the working copy, marked Device, sends its settings, and
                    // refreshes the advanced menu. Unlike the accept branch, the profile label is
                    // not set.
                    var profile = NeuroNodeProfileDao.SetCurrentProfile(factory);
                    ProfileState = ProfileState.Device;
                    NeuroNodeService.SendAllSettings(profile);
                    AdvancedMenuScreen.RefreshMenuOptions();
                    GraphScreen.CurrentProfileState = ProfileState;
                    GraphScreen.CurrentProfile = factory.Key;                    
                }
            }
            catch(Exception ex)
            {
                // Any failure while loading or applying profiles is reported in a message that is
                // not awaited, and the method returns.
                _ = this.ShowMessageAsync("Error", ex.Message);
            }
        }

        /// <summary>
        /// Ignored while the graph screen is saving settings, so a drop during a save does not send
        /// the user back to the connect screen. Otherwise the connect screen appears only after the
        /// user dismisses the message.
        /// </summary>
        private async void OnConnectionLost()
        {
            if (GraphScreen.IsSavingSettings == false)
            {
                Connection.Disconnect();
                await this.ShowMessageAsync(ResourceProvider.Get("EMGSignalLost"), ResourceProvider.Get("TapOKReconnect"));
                ShowConnectScreen();
            }
        }

        /// <summary>
        /// Hands the current state and the profile label's text to the graph screen. If the label
        /// content is null, the graph screen's profile name is left unchanged.
        /// </summary>
        private void ShowGraphScreen()
        {
            GraphScreen.Visibility = Visibility.Visible;
            ScreenTitle.Content = ResourceProvider.Get("NeuroNodeController");
            GraphScreen.CurrentProfileState = ProfileState;
            if(ProfileName != null && ProfileName.Content != null)
            {
                GraphScreen.CurrentProfile = ProfileName.Content.ToString();
            }            
        }

        /// <summary>
        /// Returns to the connect screen by hiding the graph, the menus and the other screens
        /// listed here, along with all footer buttons.
        /// </summary>
        private void ShowConnectScreen()
        {
            ConnectScreen.Visibility = Visibility.Visible;
            ScreenTitle.Content = MainScreenTitle(Version);
            GraphScreen.Visibility = Visibility.Hidden;            
            AboutScreen.Visibility = Visibility.Hidden;
            MenuScreen.Visibility = Visibility.Hidden;
            CommandsScreen.Visibility = Visibility.Hidden;
            SettingsScreen.Visibility = Visibility.Hidden;
            PinScreen.Visibility = Visibility.Hidden;
            BetaFeatures.Visibility = Visibility.Hidden;
            AdvancedMenuScreen.Visibility = Visibility.Hidden;
            AccelSettingsScreen.Visibility = Visibility.Hidden;
            HideButtons();
        }

        /// <summary>
        /// Joins the localized product name and the version with one space. For example, a name "N"
        /// and version "V" give "N V".
        /// </summary>
        private string MainScreenTitle(string version)
        {
            return string.Format("{0} {1}", ResourceProvider.Get("NeuroNodeController"), version);
        }

        /// <summary>
        /// Reads the ProductVersion of the executing assembly's file, not its assembly version.
        /// </summary>
        private string BuildVersion()
        {            
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }

        /// <summary>
        /// Handles the tabs on the graph screen. Each case hides the graph and shows the matching
        /// screen, title and footer buttons.
        /// </summary>
        private void Chart_TabSelection(object sender, ChartTabSelectionArgs e)
        {
            switch (e.Selection)
            {
                case ChartTabSelection.MAIN_MENU:
                    GraphScreen.Visibility = Visibility.Hidden;
                    MenuScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = MainScreenTitle(Version);
                    break;
                case ChartTabSelection.GRAPH_SETTINGS:
                    GraphScreen.Visibility = Visibility.Hidden;
                    if(ProfileState == ProfileState.Dirty)
                    {
                        SettingsScreen.InitSettings(true);
                    }
                    else
                    {
                        SettingsScreen.InitSettings(false);
                    }
                    SettingsScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = ResourceProvider.Get("GraphSettings");
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.IsEnabled = true;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                case ChartTabSelection.PROFILE:
                    // With unsaved changes, the save prompt runs first and opens the profile list
                    // afterwards. InvokeAsync defers it until this handler has returned.
                    if(ProfileState == ProfileState.Dirty)
                    {
                        Dispatcher.InvokeAsync(() => ShowUnsavedChangesDialog("PROFILES"));                        
                    }
                    else
                    {
                        ShowProfileDialog();
                    }                    
                    break;                
                // Before the calibrate screen is shown, it reloads its settings and files and
                // reads three switches from the profile store. Ok starts disabled until
                // CalibrationSuccess enables it.
                case ChartTabSelection.CALIBRATE:
                    SettingsScreen.Visibility = Visibility.Hidden;
                    HideButtons();                    
                    GraphScreen.Visibility = Visibility.Hidden;
                    MenuScreen.Visibility = Visibility.Hidden;
                    ProfileScreen.Visibility = Visibility.Hidden;
                    CalibrateScreen.InitSettings();
                    CalibrateScreen.InitFiles();
                    CalibrateScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
                    CalibrateScreen.AccelSwitchingIsEnabled = NeuroNodeProfileDao.AccelSwitchingIsEnabled();
                    CalibrateScreen.DynamicScalingIsEnabled = NeuroNodeProfileDao.DynamicScalingIsEnabled();
                    CalibrateScreen.AdvancedSwitch = NeuroNodeProfileDao.AdvancedSwitch();
                    CalibrateScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = ResourceProvider.Get("Autocalibrate");
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.IsEnabled = false;
                    CancelButton.Visibility = Visibility.Visible;
                    break;                
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills the profile screen with the stored profiles, leaving out the working copy. The
        /// selection still goes to the last used id even when that id is the working copy, which
        /// ProfileSettings_OnOkClick then refuses.
        /// </summary>
        private void ShowProfileDialog()
        {
            var currentProfileId = NeuroNodeProfileDao.GetLastUsedProfileId();
            GraphScreen.Visibility = Visibility.Hidden;
            ProfileScreen.Visibility = Visibility.Visible;
            if (ProfileScreen.ProfileList != null)
            {
                ProfileScreen.ProfileList.Clear();
            }
            else
            {
                ProfileScreen.ProfileList = new ObservableCollection<KeyValuePair<string, int>>();
            }

            foreach (var profile in NeuroNodeProfileDao.RetrieveProfileList())
            {
                KeyValuePair<string, int> profileName = new KeyValuePair<string, int>(profile.Name, profile.Id);
                if (profile.Id != Constants.WorkingCopyId)
                {
                    ProfileScreen.ProfileList.Add(profileName);
                }

                if (profile.Id == currentProfileId)
                {
                    ProfileScreen.SelectedProfile = profileName;
                    ProfileScreen.ProfileState = ProfileState;
                }
            }
            ScreenTitle.Content = ResourceProvider.Get("ProfileSettings");
            OkButton.Visibility = Visibility.Visible;
            OkButton.IsEnabled = true;
            CancelButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After the graph screen saves, its profile name and state become this window's state. The
        /// success flyout is shown only when the connection does not support instantaneous saves.
        /// </summary>
        private void GraphScreen_OnGraphSettingsSaved(object sender, System.EventArgs e)
        {
            ProfileName.Content = GraphScreen.CurrentProfile;
            ProfileState = GraphScreen.CurrentProfileState;

            if(Connection.SupportsInstantaneousSaves() == false)
            {
                ShowSaveSuccessFlyout();
            }            
        }

        private void ShowSaveSuccessFlyout()
        {
            SuccessTitle.Text = ResourceProvider.Get("SaveSuccess");
            SuccessMessage.Text = ResourceProvider.Get("SwitchingParametersSent");            
            SuccessFlyout.IsOpen = true;
        }

        private void GraphScreen_OnAutoBaselineReset(object sender, System.EventArgs e)
        {
            SuccessTitle.Text = ResourceProvider.Get("ResetSuccess");
            SuccessMessage.Text = ResourceProvider.Get("AutoBaselineLevelReset");            
            SuccessFlyout.IsOpen = true;
        }

        /// <summary>
        /// Hides all five footer buttons. Callers then show only the buttons their screen uses.
        /// </summary>
        private void HideButtons()
        {
            BackButton.Visibility = Visibility.Hidden;
            CancelButton.Visibility = Visibility.Hidden;
            RefreshButton.Visibility = Visibility.Hidden;
            OkButton.Visibility = Visibility.Hidden;
            DoneButton.Visibility = Visibility.Hidden;
        }        

        /// <summary>
        /// Handles the main menu. POWER sends the power-off command while the link is still open,
        /// marks the graph paused, disconnects, and returns to the connect screen.
        /// </summary>
        private void MainMenu_MainMenuSelection(object sender, MainMenuSelectionArgs e)
        {            
            switch (e.Selection)
            {
                case MainMenuSelection.GRAPH:
                    MenuScreen.Visibility = Visibility.Hidden;
                    ShowGraphScreen();
                    break;
                case MainMenuSelection.ABOUT:
                    MenuScreen.Visibility = Visibility.Hidden;
                    AboutScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = ResourceProvider.Get("AboutNeuroNode");
                    ShowBackButton("Settings");
                    RefreshButton.Visibility = Visibility.Visible;
                    break;                
                case MainMenuSelection.ADVANCED:
                    MenuScreen.Visibility = Visibility.Hidden;
                    ShowAdvancedMenuScreen();
                    break;
                case MainMenuSelection.POWER:
                    Connection.Send(Command.POWER_OFF);
                    GraphScreen.IsPaused = true;
                    Connection.Disconnect();
                    ShowConnectScreen();
                    break;
            }
        }

        /// <summary>
        /// Cancelling re-initializes the settings screen from the current state, so the unapplied
        /// edits are reloaded away before the graph returns.
        /// </summary>
        private void GraphSettings_OnCancelClick()
        {
            if (ProfileState == ProfileState.Dirty)
            {
                SettingsScreen.InitSettings(true);
            }
            else
            {
                SettingsScreen.InitSettings(false);
            }
            HideSettingsScreen();
        }

        private void CalibrateScreen_OnCancelClick()
        {            
            HideCalibrateScreen();
        }

        /// <summary>
        /// Removes the culture-change handler that is added when the advanced settings screen
        /// opens. This keeps one subscription per visit.
        /// </summary>
        private void AccelerometerSettings_OnCancelClick()
        {
            LocalizeDictionary.Instance.PropertyChanged -= AccelSettingsScreen.LocalizeDictionary_PropertyChanged;
            ShowAdvancedMenuScreen();
        }
        
        /// <summary>
        /// Applies graph settings only if the amplitude check passes. Otherwise the screen stays
        /// open with an error message.
        /// </summary>
        private async void GraphSettings_OnOkClick()
        {
            if (SettingsScreen.IsValidAmplitude())
            {                
                // UpdateSettings receives the current state and returns the new one. A Dirty
                // result clears the profile label and reloads the working copy, which the beta
                // features screen then receives.
                ProfileState = SettingsScreen.UpdateSettings(ProfileState);             
                
                if(ProfileState == ProfileState.Dirty)
                {                    
                    ProfileName.Content = string.Empty;
                    _profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
                    BetaFeatures.CurrentProfile = _profile;
                    BetaFeatures.ProfileState = ProfileState;
                }
                
                HideSettingsScreen();
            }
            else
            {
                await this.ShowMessageAsync(ResourceProvider.Get("InvalidSettings"), ResourceProvider.Get("SignalOffGreaterThanSignalOn"));
            }
        }

        /// <summary>
        /// Applies threshold changes with the same Dirty handling as the graph settings Ok, but
        /// does not hide any screen.
        /// </summary>
        public async void UpdateThresholdSettings()
        {
            ProfileState = SettingsScreen.UpdateThresholdSettings(ProfileState);

            if (ProfileState == ProfileState.Dirty)
            {
                ProfileName.Content = string.Empty;
                _profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
                BetaFeatures.CurrentProfile = _profile;
                BetaFeatures.ProfileState = ProfileState;
            }
        }

        /// <summary>
        /// Saves the beta features, hides that screen and returns to the advanced menu.
        /// </summary>
        private async void BetaFeatures_OnOkClick()
        {            
            BetaFeatures.SaveSettings();
            HideBetaFeaturesScreen();
            ShowAdvancedMenuScreen();
        }

        /// <summary>
        /// A Dirty result from calibration only clears the profile label. It does not reload the
        /// working copy into _profile.
        /// </summary>
        private async void CalibrateScreen_OnOkClick()
        {
            ProfileState = CalibrateScreen.UpdateSettings(ProfileState);

            if (ProfileState == ProfileState.Dirty)
            {
                ProfileName.Content = string.Empty;
            }

            HideCalibrateScreen();
        }

        /// <summary>
        /// The working copy cannot be chosen here. Any other selection becomes current: its
        /// settings are sent, the mode is read back, and the state is set to Clean before the graph
        /// screen is updated and shown.
        /// </summary>
        private async void ProfileSettings_OnOkClick()
        {
            if (ProfileScreen.SelectedProfile.Value == Constants.WorkingCopyId)
            {
                await this.ShowMessageAsync(ResourceProvider.Get("InvalidSelection"), ResourceProvider.Get("CannotSelectFactorySettings"));
            }
            else
            {
                var profile = NeuroNodeProfileDao.SetCurrentProfile(ProfileScreen.SelectedProfile);                
                ProfileName.Content = ProfileScreen.SelectedProfile.Key;
                ProfileState = ProfileScreen.ProfileState;
                // The same profile store is handed to the screens again so they read from it after
                // the switch.
                AccelSettingsScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
                SettingsScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
                GraphScreen.NeuroNodeProfileDao = NeuroNodeProfileDao;
                AdvancedMenuScreen.RefreshMenuOptions();

                NeuroNodeService.SendAllSettings(profile);
                NeuroNodeService.ReadMode();

                ProfileState = ProfileState.Clean;                
                GraphScreen.CurrentProfileState = ProfileState;
                GraphScreen.CurrentProfile = ProfileScreen.SelectedProfile.Key;
                HideProfileScreen();
                SettingsScreen.InitSettings(false);
            }
        }

        /// <summary>
        /// Like the graph settings cancel: the settings screen is re-initialized from the current
        /// state before the profile screen closes.
        /// </summary>
        private void ProfileSettings_OnCancelClick()
        {
            if (ProfileState == ProfileState.Dirty)
            {
                SettingsScreen.InitSettings(true);
            }
            else
            {
                SettingsScreen.InitSettings(false);
            }
            HideProfileScreen();
        }        

        /// <summary>
        /// Removes the culture-change handler first, then applies the accelerometer settings. A
        /// Dirty result gets the same label clearing and working-copy reload as the graph settings
        /// Ok.
        /// </summary>
        private void AccelerometerSettings_OnOkClick()
        {
            LocalizeDictionary.Instance.PropertyChanged -= AccelSettingsScreen.LocalizeDictionary_PropertyChanged;
            ProfileState = AccelSettingsScreen.UpdateSettings(ProfileState);
            if (ProfileState == ProfileState.Dirty)
            {
                ProfileName.Content = string.Empty;
                _profile = NeuroNodeProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());
                BetaFeatures.CurrentProfile = _profile;
                BetaFeatures.ProfileState = ProfileState;
            }
            ShowAdvancedMenuScreen();
        }

        private void HideSettingsScreen()
        {
            SettingsScreen.Visibility = Visibility.Hidden;
            ShowGraphScreen();
            HideButtons();
        }

        private void HideBetaFeaturesScreen()
        {
            BetaFeatures.Visibility = Visibility.Hidden;
            HideButtons();
        }

        private void HideProfileScreen()
        {
            ProfileScreen.Visibility = Visibility.Hidden;
            ShowGraphScreen();
            HideButtons();
        }

        /// <summary>
        /// Leaving calibration turns telemetry recording off before the graph is shown again.
        /// </summary>
        private void HideCalibrateScreen()
        {            
            CalibrateScreen.Visibility = Visibility.Hidden;
            Connection.RecordTelemetry = false;
            ShowGraphScreen();
            HideButtons();
        }

        /// <summary>
        /// The single Ok button routes by which editing screen is visible, checked in this order.
        /// When none of the first four is visible, the beta features Ok runs.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsScreen.IsVisible)
            {
                GraphSettings_OnOkClick();
            }
            else if (ProfileScreen.IsVisible)
            {
                ProfileSettings_OnOkClick();
            }
            else if (CalibrateScreen.IsVisible)
            {
                CalibrateScreen_OnOkClick();
            }
            else if (AccelSettingsScreen.IsVisible)
            {
                AccelerometerSettings_OnOkClick();
            }
            else
            {
                BetaFeatures_OnOkClick();
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            AboutScreen.Refresh();
        }

        /// <summary>
        /// Like Ok, but when none of the profile, settings or calibrate screens is visible, the
        /// accelerometer cancel runs.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileScreen.IsVisible)
            {
                ProfileSettings_OnCancelClick();
            }
            else if (SettingsScreen.IsVisible)
            {
                GraphSettings_OnCancelClick();
            }
            else if (CalibrateScreen.IsVisible)
            {
                CalibrateScreen_OnCancelClick();
            }
            else
            {
                AccelerometerSettings_OnCancelClick();
            }
        }

        /// <summary>
        /// Back from the commands screen returns to the advanced menu. Back from any other screen,
        /// such as About, goes to the main menu.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (CommandsScreen.IsVisible)
            {
                ShowAdvancedMenuScreen();
            }
            else
            {
                ShowMainMenuScreen();
            }
        }

        private void ShowMainMenuScreen()
        {
            AboutScreen.Visibility = Visibility.Hidden;
            CommandsScreen.Visibility = Visibility.Hidden;
            PinScreen.Visibility = Visibility.Hidden;
            BetaFeatures.Visibility = Visibility.Hidden;
            AdvancedMenuScreen.Visibility = Visibility.Hidden;
            MenuScreen.Visibility = Visibility.Visible;
            ScreenTitle.Content = MainScreenTitle(Version);
            HideButtons();
        }

        /// <summary>
        /// The advanced menu's options are refreshed each time it is shown, and only the Done
        /// button is visible.
        /// </summary>
        private void ShowAdvancedMenuScreen()
        {
            PinScreen.Visibility = Visibility.Hidden;
            BetaFeatures.Visibility = Visibility.Hidden;
            CommandsScreen.Visibility = Visibility.Hidden;            
            AccelSettingsScreen.Visibility = Visibility.Hidden;
            AdvancedMenuScreen.Visibility = Visibility.Visible;
            ScreenTitle.Content = ResourceProvider.Get("AdvancedMenu");
            AdvancedMenuScreen.RefreshMenuOptions();
            HideButtons();
            DoneButton.Visibility = Visibility.Visible;
        }        

        /// <summary>
        /// Reached only after the PIN screen accepts a PIN. Back from here leads to the advanced
        /// menu.
        /// </summary>
        private void ShowCommandsScreen()
        {
            PinScreen.Visibility = Visibility.Hidden;
            BetaFeatures.Visibility = Visibility.Hidden;
            CommandsScreen.Visibility = Visibility.Visible;
            ScreenTitle.Content = ResourceProvider.Get("Commands");
            HideButtons();
            ShowBackButton("AdvancedMenu");
        }

        private void OnBetaFeaturesCancel(object sender, System.EventArgs e)
        {
            ShowAdvancedMenuScreen();
        }

        private void OnPinScreenCancel(object sender, System.EventArgs e)
        {
            ShowAdvancedMenuScreen();
        }

        private void OnPinScreenPinAccepted(object sender, System.EventArgs e)
        {
            ShowCommandsScreen();
        }

        /// <summary>
        /// A rejected PIN shows an error flyout, and the PIN screen stays visible for another
        /// attempt.
        /// </summary>
        private void OnPinScreenPinRejected(object sender, System.EventArgs e)
        {
            ErrorTitle.Text = ResourceProvider.Get("InvalidPIN");
            ErrorMessage.Text = ResourceProvider.Get("PleaseEnterPIN");            
            ErrorFlyout.IsOpen = true;
        }

        /// <summary>
        /// Persists acceptance at once, so Init hides the license overlay on the next start.
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.LicenseAccepted = true;
            Settings.Default.Save();
            LicenseAgreement.Visibility = Visibility.Hidden;
        }        

        /// <summary>
        /// ApplyTemplate makes sure the button's template has been built, so FindName can locate
        /// the BackButtonLabel element. The label text is then looked up as a resource key.
        /// </summary>
        private void ShowBackButton(string label)
        {
            BackButton.Visibility = Visibility.Visible;            
            BackButton.ApplyTemplate();
            TextBlock backButtonLabel = (TextBlock)BackButton.Template.FindName("BackButtonLabel", BackButton);
            backButtonLabel.Text = ResourceProvider.Get(label);            
        }

        /// <summary>
        /// Handles the advanced menu. Advanced settings and beta features reuse the shared Ok and
        /// Cancel buttons.
        /// </summary>
        private void OnAdvancedMenuSelection(object sender, AdvancedMenuSelectionArgs e)
        {
            switch (e.Selection)
            {
                case AdvancedMenuSelection.ADVANCED_SETTINGS:
                    AdvancedMenuScreen.Visibility = Visibility.Hidden;
                    if (ProfileState == ProfileState.Dirty)
                    {
                        AccelSettingsScreen.InitSettings(true);
                    }
                    else
                    {
                        AccelSettingsScreen.InitSettings(false);
                    }
                    AccelSettingsScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = ResourceProvider.Get("AdvancedSettings");
                    HideButtons();                                       
                    CancelButton.Visibility = Visibility.Visible;
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.IsEnabled = true;
                    // While the advanced settings screen is open, it is subscribed to culture
                    // changes. Both the Ok and Cancel handlers remove this subscription.
                    LocalizeDictionary.Instance.PropertyChanged += AccelSettingsScreen.LocalizeDictionary_PropertyChanged;
                    break;
                case AdvancedMenuSelection.BETA:                                        
                    AdvancedMenuScreen.Visibility = Visibility.Hidden;
                    HideButtons();
                    CancelButton.Visibility = Visibility.Visible;
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.IsEnabled = true;                    
                    BetaFeatures.ProfileState = ProfileState;
                    BetaFeatures.CurrentProfile = _profile;
                    BetaFeatures.InitPage();
                    BetaFeatures.Visibility = Visibility.Visible;
                    ScreenTitle.Content = ResourceProvider.Get("BetaFeatures");
                    break;
                // Commands are reached through the PIN screen first. Its events then decide
                // whether to show the commands screen.
                case AdvancedMenuSelection.COMMANDS:
                    AdvancedMenuScreen.Visibility = Visibility.Hidden;
                    PinScreen.Visibility = Visibility.Visible;
                    ScreenTitle.Content = "";
                    break;
                case AdvancedMenuSelection.BLUETOOTH:
                    // With unsaved changes, the save prompt runs before the Bluetooth reset
                    // confirmation, deferred through InvokeAsync.
                    if(ProfileState == ProfileState.Dirty)
                    {
                        Dispatcher.InvokeAsync(() => ShowUnsavedChangesDialog("BLUETOOTH"));
                    }
                    else
                    {                        
                        ShowResetBluetoothDialog();
                    }                    
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks whether to save before continuing with nextAction. Choosing No continues without
        /// saving and leaves the state Dirty. Choosing Yes continues only if SaveSettings returns
        /// true. For example, a save that throws returns false, so the profile list or Bluetooth
        /// reset is not opened.
        /// </summary>
        private async void ShowUnsavedChangesDialog(string nextAction)
        {
            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = ResourceProvider.Get("Yes").ToUpper(),
                NegativeButtonText = ResourceProvider.Get("No").ToUpper(),
            };

            MessageDialogResult result = await this.ShowMessageAsync("Unsaved Changes Exist", "Save changes to this profile?", MessageDialogStyle.AffirmativeAndNegative, settings);
            if (result == MessageDialogResult.Affirmative && !SaveSettings())
            {
                return;
            }

            switch (nextAction)
            {
                case "BLUETOOTH":
                    ShowResetBluetoothDialog();
                    break;
                case "PROFILES":
                    ShowProfileDialog();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the save dialog prefilled with the current profile's name, listing the stored
        /// profiles without the working copy. The return value is false only when an exception is
        /// caught. A cancelled dialog still returns true, so callers go ahead.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                var dialog = new SaveProfileDialog(_profile.Name);
                dialog.Owner = Application.Current.MainWindow;
                if (dialog.ProfileList != null)
                {
                    dialog.ProfileList.Clear();
                }
                else
                {
                    dialog.ProfileList = new ObservableCollection<KeyValuePair<string, int>>();
                }

                var profiles = NeuroNodeProfileDao.RetrieveProfileList();
                var lastUsedProfileId = NeuroNodeProfileDao.GetLastUsedProfileId();
                foreach (var profile in profiles)
                {
                    var item = new KeyValuePair<string, int>(profile.Name, profile.Id);

                    if (profile.Id != Constants.WorkingCopyId)
                    {
                        dialog.ProfileList.Add(item);
                    }
                    if (profile.Id == lastUsedProfileId)
                    {
                        dialog.SelectedProfile = item;
                        dialog.PreSelectedProfile = item.Key;
                        dialog.ProfileState = ProfileState;
                    }
                }

                if (dialog.ShowDialog() == true)
                {
                    if (dialog.SaveProfile == true)
                    {
                        var name = string.Empty;
                        // A new name takes priority, and otherwise the selected profile's name is
                        // used. For example, a new name of "" is kept, so the empty check below
                        // skips the save, while a null new name falls back to the selection.
                        if (dialog.NewProfileName != null)
                        {
                            name = dialog.NewProfileName;
                        }
                        else
                        {
                            name = dialog.SelectedProfile.Key;
                        }

                        if (string.IsNullOrEmpty(name) == false)
                        {
                            // Creates or overwrites the named profile, makes it current, marks the
                            // state Clean and shows its name.
                            var profile = NeuroNodeProfileDao.CreateOrUpdateProfile(name);
                            _profile = profile;
                            ProfileState = ProfileState.Clean;
                            ProfileName.Content = profile.Name;
                        }
                    }

                    // Saving to the device is independent of saving the profile, so the dialog can
                    // do either one, both, or neither.
                    if (dialog.SaveToDevice == true)
                    {
                        NeuroNodeService.SaveSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                _ = this.ShowMessageAsync("Error", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// After confirmation, sends the Bluetooth reset command, marks the state Clean, waits half
        /// a second, and shuts the application down. Because the state is Clean, Window_Closing
        /// finds no unsaved changes.
        /// </summary>
        private async void ShowResetBluetoothDialog()
        {
            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = ResourceProvider.Get("Yes").ToUpper(),
                NegativeButtonText = ResourceProvider.Get("No").ToUpper()
            };

            MessageDialogResult result = await this.ShowMessageAsync(ResourceProvider.Get("ResetBluetoothCloseApplication"), 
                ResourceProvider.Get("ResetAreYouSure"),
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            if (result == MessageDialogResult.Affirmative)
            {
                Connection.Send(Command.RESET_BLUETOOTH);
                ProfileState = ProfileState.Clean;

                await Task.Delay(500);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Done saves the application settings before returning to the main menu.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.Save();
            ShowMainMenuScreen();
        }

        /// <summary>
        /// Public helper that forwards one or more commands to the device in a single Send call.
        /// </summary>
        public void Pause(params Command[] commands)
        {
            Connection.Send(commands);
        }

        /// <summary>
        /// With unsaved changes, closing asks for confirmation, and answering No cancels the close.
        /// The label is often blank after edits, because a Dirty state clears it, so the message
        /// can show an empty profile name.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(ProfileState == ProfileState.Dirty)
            {
                var result = MessageBox.Show("Last selected profile " + ProfileName.Content?.ToString() + " has changed. Close without saving?", "Question", MessageBoxButton.YesNo);
                if(result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
