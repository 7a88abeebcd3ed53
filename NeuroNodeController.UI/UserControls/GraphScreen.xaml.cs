/*
 * Shows a live scrolling chart of the device's signal and accelerometer data, cues the user with a
 * beep or screen flash when the signal crosses its threshold, and lets them pause, adjust
 * thresholds and save profiles. Connection events reach OnSignalFeedChanged, which stores the
 * latest sample in fields on the UI thread. A background loop, GraphScroll, then appends each new
 * sample to the nine chart series, keeping a window of at most 200 points. Settings-related events
 * reload the stored profile through UpdateSettingsData, which sets the mode flags, axis ranges,
 * label formatters and trace visibility. Play and Pause toggle IsPaused, which that loop reads,
 * and a lost signal pauses the screen and raises SignalLost. Connection, NeuroNodeService,
 * NeuroNodeInfoService, NeuroNodeProfileDao, SettingsScreen and MainWindow must be assigned before
 * the control becomes visible or renders, because those paths use them directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using LiveCharts.Geared;
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.UI.Windows;
using Serilog;
using NeuroNodeController.UI.EventArgs;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Data.Models;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Localization.Extensions;
using System.Windows.Input;
using MahApps.Metro.Controls;
using NeuroNodeController.UI.Models;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics;
using NeuroNodeController.UI.Properties;

namespace NeuroNodeController.UI.UserControls
{
    public partial class GraphScreen : INotifyPropertyChanged
    {
        /// <summary>
        /// Set to the current time on every feed event and reset to DateTime.MinValue by Play.
        /// IsSignalLost reads MinValue as "nothing received since Play".
        /// </summary>
        private DateTime _lastSignalFeedAt;
        /// <summary>
        /// Set by Play and cleared to MinValue by Pause. Signal-loss checks start only 5000 ms
        /// after this moment, and never while it is MinValue.
        /// </summary>
        private DateTime _playAt;

        /// <summary>
        /// These fields hold the most recent sample from the connection. They are written by the
        /// feed handler and read by the plotting lambda, and both run on the dispatcher.
        /// </summary>
        private double _threshold;
        /// <summary>
        /// Doubles as a "new sample" flag. The plotting lambda plots only when this is at least 0
        /// and sets it to -1 afterwards, so each feed event yields at most one chart point.
        /// </summary>
        private double _signalFeed;
        private double _signalOff;
        private double _accelX;
        private double _accelY;
        private double _accelZ;
        private double _accelActivity;
        private double _accelAverage;
        private double _accelDelta;

        /// <summary>
        /// The upper limit offset as plotted: converted to Gs in accel switching mode, otherwise
        /// used raw. It is added to the threshold in _argsUpperlimit. For example, threshold 30 and
        /// EMG upper limit 20 give a trace at 50.
        /// </summary>
        private double _argsUpperlimitToAdd;
        private double _upperlimit; // Advanced switching only
        private double _argsUpperlimit;

        /// <summary>
        /// Copied from profile.Sensitivity in UpdateSettingsData; Scaled picks its divisor from it.
        /// </summary>
        private byte _accelSensitivity;
        private NeuroNodeInfo _neuroNodeInfo;
        private bool _audioSignalEnabled;
        private bool _visualSignalEnabled;
        /// <summary>
        /// Arms the cue. A cue fires only while this is true and clears it; it is set again when
        /// the signal drops below signal-off, or when the accel average is exactly 0. It starts
        /// false, so the first cue needs such a drop first.
        /// </summary>
        private bool _readyToSignal;
        /// <summary>
        /// Loaded once from the packaged beep.wav resource in the constructor and reused for every
        /// audio cue.
        /// </summary>
        private SoundPlayer _beep;
        private StreamResourceInfo _info;
        /// <summary>
        /// X coordinate of the next chart point in milliseconds. It advances by 50 for each plotted
        /// sample, so 200 points span 10000 ms.
        /// </summary>
        private double _timestamp;
        /// <summary>
        /// True only when the device supports accel switching and the profile enables it. When set,
        /// cues come from CheckTelemetry instead of CheckSignal, and limits and thresholds are
        /// converted to Gs for display.
        /// </summary>
        private bool _accelSwitchingIsEnabled;
        public INeuroNodeService NeuroNodeService { get; set; }
        public INeuroNodeInfoService NeuroNodeInfoService { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }
        public INeuroNodeConnection Connection { get; set; }
        public string CurrentProfile { get; set; }
        public ProfileState CurrentProfileState { get; set; }
        public bool IsPaused { get; set; }
        public bool IsSavingSettings { get; set; }
        /// <summary>
        /// Series bound by the XAML through DataContext. UpdateChartValues caps each at 200 points,
        /// and ClearAllChartValues empties them all when the screen becomes visible.
        /// </summary>
        public GearedValues<MeasureModel> UpperLimitChartValues { get; set; }
        public GearedValues<MeasureModel> ThresholdChartValues { get; set; }
        public GearedValues<MeasureModel> AmplitudeChartValues { get; set; }
        public GearedValues<MeasureModel> SignalOffChartValues { get; set; }
        public GearedValues<MeasureModel> AccelXChartValues { get; set; }
        public GearedValues<MeasureModel> AccelYChartValues { get; set; }
        public GearedValues<MeasureModel> AccelZChartValues { get; set; }
        public GearedValues<MeasureModel> AccelAverageChartValues { get; set; }
        public GearedValues<MeasureModel> AccelDeltaChartValues { get; set; }
        /// <summary>
        /// Turns an X value in milliseconds into minutes and seconds, for example 65000 becomes
        /// "01:05".
        /// </summary>
        public Func<double, string> DateTimeFormatter { get; set; }
        public Func<double, string> YAxisFormatter { get; set; }
        public Func<double, string> YAxisRightFormatter { get; set; }
        /// <summary>
        /// Left axis maximum set by UpdateYAxis, never below 0.1; the switch tracing step is drawn
        /// at half this value.
        /// </summary>
        public double YAxisMax { get; set; }
        /// <summary>
        /// Right axis range set by UpdateAccelData. It is symmetric around zero when any
        /// accelerometer axis is shown, and runs from 0 otherwise.
        /// </summary>
        public double YAxisRightMax { get; set; }
        public double YAxisRightMin { get; set; }

        /// <summary>
        /// Hex colour strings that UpdateAccelData turns into brushes with BrushConverter for the
        /// trace strokes.
        /// </summary>
        public const string COLOR_AUTOCALIBRATE = "#f7ff00";

        public const string COLOR_XCOORD = "#DE00B0";
        public const string COLOR_YCOORD = "#FFC642";
        public const string COLOR_ZCOORD = "#E93323";
        public const string COLOR_SIGNALON = "#8EC642";
        public const string COLOR_SIGNALOFF = "#EE8733";
        public const string COLOR_ACCELACTIVITY = "#545454";
        public const string COLOR_ACCELAVERAGE = "#AAAAAA";
        public const string COLOR_SWITCHTRACING = "#FFFFFF";
        public const string COLOR_ACCELDELTA = "#D3D3D3";
        public const string COLOR_SLIDER = "#87cdef";
        public const string COLOR_AMPLITUDE = "#4EC6F2";
        public const string COLOR_UPPERLIMIT = "#FF2226";

        /// <summary>
        /// Chooses between the dynamic and static threshold actions in the plus/minus handlers. It
        /// also collapses the signal-off buttons and label on the threshold panel.
        /// </summary>
        private bool _dynamicScalingIsEnabled;
        /// <summary>
        /// True only when the device supports switch tracing and the profile enables it. It draws
        /// the accel average trace as a step at half YAxisMax and makes its stroke visible.
        /// </summary>
        private bool _switchtracingisenabled;
        private FirmwareVersionSeries _firmwareVersionSeries;
        private MediaPlayer mediaPlayer;

        /// <summary>
        /// Raises PropertyChanged on every set, so bindings to the calibration status refresh.
        /// </summary>
        public CalibrationStatus CurrentCalibrationStatus
        {
            get { return _calibrationStatus; }
            set
            {
                _calibrationStatus = value;
                OnPropertyChanged(nameof(CurrentCalibrationStatus));
            }
        }
        private bool _isSecondsOnly;
        private CalibrationStatus _calibrationStatus;
        private int _numberOfInstructionColumns;
        private List<CalibrationInstruction> _instructions;
        private int _thisInstruction;
        private string _startKeyword;
        private string _activateKeyword;
        private string _releaseKeyword;
        private string _holdKeyword;

        private int _totalInstructions;
        private TimeSpan _lastInstruction;
       
        private string _nextActivate;
        /// <summary>
        /// Toggled by a chart click and by the panel's back button; UpdateThresholdPanelVisibility
        /// switches between the threshold controls and the main controls.
        /// </summary>
        private bool _showThresholdPanel;
        /// <summary>
        /// Snapshots taken in Pause. While paused in dynamic mode, the threshold preview is drawn
        /// at the feed threshold from the pause plus how far the dynamic setting has moved since.
        /// For example, a threshold of 40 at pause, a setting of 10 at pause and a setting of 12
        /// now give a trace at 42.
        /// </summary>
        private double _dynamicSignalOnSettingValueAtPause;
        private double _dynamicSignalOnSignalFeedValueAtPause;

        private DateTime TimerStart { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every set so the bound text updates.
        /// </summary>
        public string NextActivateString
        {
            get { return _nextActivate; }
            set
            {
                _nextActivate = value;
                OnPropertyChanged(nameof(NextActivateString));
            }
        }

        /// <summary>
        /// Raised for the host to switch tabs, react to saved settings or a baseline reset, or
        /// handle a lost signal; SignalLost is raised from the background plotting thread.
        /// </summary>
        public event EventHandler<ChartTabSelectionArgs> OnChartTabSelection;
        public event EventHandler<System.EventArgs> OnGraphSettingsSaved;
        public event EventHandler<System.EventArgs> OnAutoBaselineReset;
        public event EventHandler<System.EventArgs> SignalLost;

        public MainWindow MainWindow { get; set; }
        public SettingsScreen SettingsScreen { get; set; }

        /// <summary>
        /// Creates the empty series and axis formatters and loads the beep before
        /// InitializeComponent. The XAML bindings then resolve against this instance through
        /// DataContext. The plotting thread starts last and runs for the life of the process.
        /// </summary>
        public GraphScreen()
        {
            UpperLimitChartValues = new GearedValues<MeasureModel>();
            ThresholdChartValues = new GearedValues<MeasureModel>();
            AmplitudeChartValues = new GearedValues<MeasureModel>();
            SignalOffChartValues = new GearedValues<MeasureModel>();
            AccelXChartValues = new GearedValues<MeasureModel>();
            AccelYChartValues = new GearedValues<MeasureModel>();
            AccelZChartValues = new GearedValues<MeasureModel>();
            AccelAverageChartValues = new GearedValues<MeasureModel>();
            AccelDeltaChartValues = new GearedValues<MeasureModel>();
            DateTimeFormatter = value => TimeSpan.FromMilliseconds(value).ToString(@"mm\:ss");
            YAxisFormatter = value => string.Format("{0:0}", value);
            YAxisRightFormatter = value => string.Format("{0:0}", value);

            _neuroNodeInfo = new NeuroNodeInfo();
            // The WAV stream is read fully by Load here, so the first PlaySync does not pay the
            // loading cost.
            _info = Application.GetResourceStream(new Uri("/Sounds/beep.wav", UriKind.Relative));
            _beep = new SoundPlayer(_info.Stream);
            _beep.Load();

            InitializeComponent();
            DataContext = this;
            IsVisibleChanged += OnVisibilityChanged;

            // A background thread does not keep the process alive, so the endless GraphScroll loop
            // ends when the application exits.
            new Thread(GraphScroll) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Acts only when the control becomes visible. It clears old chart points, reloads the
        /// profile for the device's firmware series, refreshes the battery image, asks the device
        /// for its battery status, sets up the autocalibrate button and then resumes plotting.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ClearAllChartValues();
                _firmwareVersionSeries = Connection.RetrieveFirmwareVersionSeries();
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(_firmwareVersionSeries);
                UpdateSettingsData(Connection.Preferences, profile);
                UpdateBatteryImage(NeuroNodeInfoService.BuildBatteryImageUriString());
                Connection.Send(Command.READ_BATTERY_STATUS);
                _firmwareVersionSeries = Connection.RetrieveFirmwareVersionSeries();
                BtnAutocalibrate.IsEnabled = false;
                BtnAutocalibrate.Visibility = Visibility.Hidden;
                // The autocalibrate button is shown and enabled only when the application setting
                // AutocalibationEnabled is true.
                if (Settings.Default.AutocalibationEnabled)
                {
                    BtnAutocalibrate.IsEnabled = true;
                    BtnAutocalibrate.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnAutocalibrate.IsEnabled = false;
                    BtnAutocalibrate.Visibility = Visibility.Hidden;
                }

                // If IsSavingSettings is still set from a device save, this Play call only clears
                // that flag and leaves the screen paused.
                Play();
            }
        }

        /// <summary>
        /// Rendering can happen many times, so each handler is first removed and then added. A
        /// delegate made from the same method on the same instance compares equal, so each handler
        /// stays subscribed at most once.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Connection.SignalFeedChanged -= new EventHandler<SignalFeedChangedEventArgs>(OnSignalFeedChanged);
            Connection.SignalFeedChanged += new EventHandler<SignalFeedChangedEventArgs>(OnSignalFeedChanged);
            Connection.StaticSettingsChanged -= new EventHandler<System.EventArgs>(OnStaticSettingsChanged);
            Connection.StaticSettingsChanged += new EventHandler<System.EventArgs>(OnStaticSettingsChanged);
            Connection.AccelSettingsChanged -= new EventHandler<System.EventArgs>(OnAccelSettingsChanged);
            Connection.AccelSettingsChanged += new EventHandler<System.EventArgs>(OnAccelSettingsChanged);
            Connection.DynamicSettingsEnabledChanged -= new EventHandler<System.EventArgs>(OnDynamicSettingsEnabledChanged);
            Connection.DynamicSettingsEnabledChanged += new EventHandler<System.EventArgs>(OnDynamicSettingsEnabledChanged);
            Connection.ModeChanged -= new EventHandler<System.EventArgs>(OnModeChanged);
            Connection.ModeChanged += new EventHandler<System.EventArgs>(OnModeChanged);
            Connection.InfoChanged -= new EventHandler<InfoChangedEventArgs>(OnNeuroNodeInfoChanged);
            Connection.InfoChanged += new EventHandler<InfoChangedEventArgs>(OnNeuroNodeInfoChanged);
            Connection.UpperLimitChanged -= new EventHandler<System.EventArgs>(OnUpperLimitChanged);
            Connection.UpperLimitChanged += new EventHandler<System.EventArgs>(OnUpperLimitChanged);
        }
        

        /// <summary>
        /// Marshals the feed to the dispatcher so the fields are written on the same thread that
        /// the plotting lambda reads them on. The cue check uses the incoming values before the
        /// fields are overwritten.
        /// </summary>
        private void OnSignalFeedChanged(object sender, SignalFeedChangedEventArgs args)
        {
            Dispatcher.InvokeAsync(() =>
            {
                
                _lastSignalFeedAt = System.DateTime.Now;
                

                if (!_accelSwitchingIsEnabled)
                {
                    // In EMG mode the cue follows the amplitude against the threshold and
                    // signal-off levels; in accel switching mode it follows the accel average.
                    CheckSignal(args.Threshold, args.Amplitude, args.SignalOff);
                }
                else
                {
                    CheckTelemetry(args.LastAccelAverage, args.AccelAverage);
                }

                _threshold = args.Threshold;
                _signalFeed = args.Amplitude;
                _signalOff = args.SignalOff;
                _accelX = args.AccelX;
                _accelY = args.AccelY;
                _accelZ = args.AccelZ;
                _accelActivity = args.AccelActivity;
                _accelAverage = args.AccelAverage;
                _accelDelta = args.AccelDelta;

                // The upper limit offset is converted to Gs only in accel switching mode, so that
                // it matches the threshold's unit when the two are added below.
                _argsUpperlimitToAdd = _accelSwitchingIsEnabled ? ToGs(_upperlimit) : _upperlimit;
                _argsUpperlimit = _threshold + _argsUpperlimitToAdd;
            });
        }
        
       
        /// <summary>
        /// Divides a raw accelerometer value by a sensitivity-dependent factor: 500 for sensitivity
        /// 1, 250 for 2, and 1000 otherwise. For example, 1000 at sensitivity 2 gives 4.0.
        /// </summary>
        private double Scaled(double accelValue)
        {
            switch (_accelSensitivity)
            {
                case 1:
                    return accelValue / 500.0;
                case 2:
                    return accelValue / 250.0;
                default:
                    return accelValue / 1000.0;

            }
        }


        private double ToMicrovolts(double adUnits)
        {
            return SignalFeedUtils.ToMicrovolts(adUnits, _neuroNodeInfo);
        }

        private double ToGs(double milliGs)
        {
            return SignalFeedUtils.ToGs(milliGs);
        }

        /// <summary>
        /// Hysteresis between two levels. Crossing above the threshold while armed fires one cue
        /// and disarms; only a reading below signal-off re-arms. With a threshold of 50 and
        /// signal-off of 30, the readings 55, 60, 40, 25, 52 fire at 55, stay quiet at 60 and 40,
        /// re-arm at 25 and fire again at 52.
        /// </summary>
        private void CheckSignal(double threshold, double signalFeed, double signalOff)
        {
            
            if (_readyToSignal && signalFeed > threshold)
            {
                if (IsVisible && _audioSignalEnabled)
                {
                    // PlaySync blocks until the beep finishes, so it runs on the thread pool to
                    // keep the UI thread free.
                    Task.Run(() => PlaySound()).ConfigureAwait(false);
                }

                if (IsVisible && _visualSignalEnabled)
                {
                    // FlashScreen sleeps for 100 ms, so it runs as a task rather than on the
                    // dispatcher.
                    Task.Factory.StartNew(FlashScreen);
                }

                _readyToSignal = false;
            }
            else if (signalFeed < signalOff)
            {
                _readyToSignal = true;
            }
        }

        /// <summary>
        /// Accelerometer version of the cue: fires once when the accel average becomes positive
        /// while armed, and re-arms only when it returns to exactly 0.
        /// </summary>
        private void CheckTelemetry(double lastAccelAverage, double thisAccelAverage)
        {
            if (_readyToSignal && thisAccelAverage > 0)
            {
                if (IsVisible && _audioSignalEnabled)
                {
                    Task.Run(() => PlaySound()).ConfigureAwait(false);
                }

                if (IsVisible && _visualSignalEnabled)
                {
                    Task.Factory.StartNew(FlashScreen);
                }

                _readyToSignal = false;
            }
            else if (thisAccelAverage == 0)
            {
                _readyToSignal = true;
            }
        }

        private void PlaySound()
        {
            _beep.PlaySync();
        }

        /// <summary>
        /// Shows the black mask for about 100 ms. Both visibility changes go through the dispatcher
        /// because this runs off the UI thread.
        /// </summary>
        private void FlashScreen()
        {
            Dispatcher.InvokeAsync(() =>
            {
                BlackMask.Visibility = Visibility.Visible;
            });
            Thread.Sleep(100);
            Dispatcher.InvokeAsync(() =>
            {
                BlackMask.Visibility = Visibility.Hidden;
            });
        }

        private void UpdateZeroBaseLineButton(bool autoBaselineEnabled)
        {
        }

        /// <summary>
        /// Redraws the threshold and signal-off lines, mainly while paused. Values are converted to
        /// Gs in accel switching mode. The Y of every existing point is overwritten, so the whole
        /// horizontal line moves, and the chart is then forced to update.
        /// </summary>
        private void UpdateThresholdTraces(double signalOn, double signalOff, bool useSignalOff)
        {
            if (_accelSwitchingIsEnabled)
            {
                signalOn = SignalFeedUtils.ToGs(signalOn);
                signalOff = SignalFeedUtils.ToGs(signalOff);
            }

            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("UpdateThresholdTraces  signalOn:" + signalOn + " signalOff:" + signalOff);
                // Only the Y of the passed model is used; the X of the existing points is kept.
                ReplaceChartValues(ThresholdChartValues, new MeasureModel
                {
                    X = 0,
                    Y = signalOn
                });
                if (useSignalOff)
                {
                    ReplaceChartValues(SignalOffChartValues, new MeasureModel
                    {
                        X = 0,
                        Y = signalOff
                    });
                }

                LiveChart.Update();
            });
        }

        /// <summary>
        /// Endless loop with a 1 ms sleep. While playing it either detects signal loss or queues a
        /// plotting step on the dispatcher. The chart rate follows the feed rate, because only the
        /// first queued step after a new sample plots anything.
        /// </summary>
        private void GraphScroll()
        {
            while (true)
            {
                if (!IsPaused)
                {
                    // Loss detection is skipped while a device save is in progress. Setting
                    // IsPaused here makes SignalLost fire once, until the next Play.
                    if (!IsSavingSettings && IsSignalLost())
                    {
                        IsPaused = true;
                        SignalLost?.Invoke(this, new System.EventArgs());
                    }
                    else
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            if (_signalFeed >= 0)
                            {
                                // One sample equals 1/20 s, i.e. 50 ms, on the X axis. After 200
                                // samples X is 10000, shown as "00:10".
                                _timestamp += 1.0 / 20.0 * 1000.0;

                                UpdateChartValues(UpperLimitChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _argsUpperlimit
                                });
                                UpdateChartValues(ThresholdChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _threshold 
                                });
                                UpdateChartValues(AmplitudeChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _signalFeed
                                });
                                UpdateChartValues(SignalOffChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _signalOff
                                });
                                UpdateChartValues(AccelXChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _accelX
                                });
                                UpdateChartValues(AccelYChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _accelY
                                });
                                UpdateChartValues(AccelZChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _accelZ
                                });
                                // With switch tracing, a positive accel average is drawn as a flat
                                // step at half the left axis maximum instead of its raw value,
                                // giving an on/off trace. For example, YAxisMax 2 gives a step at
                                // 1.0.
                                if (_switchtracingisenabled && _accelAverage > 0)
                                {
                                    UpdateChartValues(AccelAverageChartValues, new MeasureModel
                                    {
                                        X = _timestamp,
                                        Y = YAxisMax / 2.0
                                    });
                                }
                                else
                                {
                                    UpdateChartValues(AccelAverageChartValues, new MeasureModel
                                    {
                                        X = _timestamp,
                                        Y = _accelAverage
                                    });
                                }
                                UpdateChartValues(AccelDeltaChartValues, new MeasureModel
                                {
                                    X = _timestamp,
                                    Y = _accelDelta
                                });

                                _signalFeed = -1.0;//Fix frames per second, reset after being assigned!
                            }
                        });
                    }
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// True only when more than 5000 ms have passed since Play and either no sample has arrived
        /// since Play or the last one is more than 1000 ms old.
        /// </summary>
        private bool IsSignalLost()
        {
            return HasBeen5SecondsSincePlay() && (NoSignalReceived() || NoSignalReceivedInLast1Second());
        }

        /// <summary>
        /// A paused screen has _playAt set to MinValue, so it never reports a lost signal.
        /// </summary>
        private bool HasBeen5SecondsSincePlay()
        {
            return _playAt != DateTime.MinValue && TimeUtils.MillisSince(_playAt) > 5000;
        }

        private bool NoSignalReceived()
        {
            return _lastSignalFeedAt == DateTime.MinValue;
        }

        private bool NoSignalReceivedInLast1Second()
        {
            return TimeUtils.MillisSince(_lastSignalFeedAt) > 1000;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; it is used after settings updates so the axes
        /// rebind.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ClearAllChartValues()
        {
            UpperLimitChartValues.Clear();
            ThresholdChartValues.Clear();
            AmplitudeChartValues.Clear();
            SignalOffChartValues.Clear();
            AccelXChartValues.Clear();
            AccelYChartValues.Clear();
            AccelZChartValues.Clear();
            AccelAverageChartValues.Clear();
            AccelDeltaChartValues.Clear();
        }

        /// <summary>
        /// Keeps a sliding window of at most 200 points. At 200 or more the oldest is removed
        /// before adding, so 200 drops to 199 and returns to 200. On an empty series the first
        /// value is null, but removal only happens above 199 points.
        /// </summary>
        private void UpdateChartValues(GearedValues<MeasureModel> values, MeasureModel value)
        {
            var firstValue = values.DefaultIfEmpty(null).FirstOrDefault();

            if (values.Count > 199)
            {
                values.Remove(firstValue);
            }

            if (values.Count < 200)
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// Copies only the Y of the given model into every existing point; an empty series stays
        /// empty.
        /// </summary>
        private void ReplaceChartValues(GearedValues<MeasureModel> values, MeasureModel value)
        {
            for (var i = 0; i < values.Count; ++i)
            {
                values.ElementAt(i).Y = value.Y;
            }
        }

        /// <summary>
        /// Stops the feed before asking the host to show the main menu.
        /// </summary>
        private void MainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            Pause(Command.STOP_FEED);
            OnChartTabSelection?.Invoke(this, new ChartTabSelectionArgs(ChartTabSelection.MAIN_MENU));
        }

        /// <summary>
        /// The first click opens the threshold panel; while it is open, further clicks toggle
        /// between play and pause.
        /// </summary>
        private void OnChartClick(object sender, RoutedEventArgs e)
        {
            if (!_showThresholdPanel)
            {
                _showThresholdPanel = true;
                UpdateThresholdPanelVisibility();
            }
            else
            {
                if (IsPaused)
                {
                    PlayButton_Click(null, null);
                }
                else
                {
                    PauseButton_Click(null, null);
                }
            }
        }

        private void ThresholdPanelBack_OnClick(object sender, RoutedEventArgs e)
        {
            _showThresholdPanel = false;
            UpdateThresholdPanelVisibility();
        }

        /// <summary>
        /// The threshold controls and the main controls swap visibility. The signal-off buttons and
        /// label are collapsed whenever dynamic scaling is on.
        /// </summary>
        private void UpdateThresholdPanelVisibility()
        {
            ThresholdControls.Visibility = _showThresholdPanel ? Visibility.Visible : Visibility.Hidden;
            SignalOffMinus.Visibility = _dynamicScalingIsEnabled ? Visibility.Collapsed : Visibility.Visible;
            SignalOffPlus.Visibility = _dynamicScalingIsEnabled ? Visibility.Collapsed : Visibility.Visible;
            SignalOffLabel.Visibility = _dynamicScalingIsEnabled ? Visibility.Collapsed : Visibility.Visible;
            MainControls.Visibility = _showThresholdPanel ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Resets the timers so that loss detection waits another 5000 ms and counts as "nothing
        /// received" until the first new sample arrives.
        /// </summary>
        public void Play()
        {
            _playAt = DateTime.Now;
            _lastSignalFeedAt = DateTime.MinValue;
            // A pending IsSavingSettings flag is consumed here without resuming, so the next Play
            // call after a device save returns early.
            if (IsSavingSettings)
            {
                IsSavingSettings = false;
                return;
            }

            PlayButton.Visibility = Visibility.Hidden;
            PauseButton.Visibility = Visibility.Visible;
            IsPaused = false;
            NeuroNodeService.Play();
        }

        
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        
        /// <summary>
        /// Clearing _playAt turns loss detection off, and IsPaused stops GraphScroll from plotting.
        /// The given commands are sent to the device. Pause then snapshots the dynamic signal-on
        /// setting and the current threshold for the paused preview.
        /// </summary>
        public void Pause(params Command[] commands)
        {
            _playAt = DateTime.MinValue;
            IsPaused = true;
            Connection.Send(commands);
            PlayButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Hidden;
            _dynamicSignalOnSettingValueAtPause = SettingsScreen.DynamicSignalOn.Value;
            if (_accelSwitchingIsEnabled)
            {
                // In accel switching mode the threshold is stored in milli-Gs, the unit of the
                // setting. The preview adds the setting's change to it, and UpdateThresholdTraces
                // then converts the sum to Gs.
                _dynamicSignalOnSignalFeedValueAtPause = SignalFeedUtils.ToMilliGs(_threshold);
            }
            else
            {
                _dynamicSignalOnSignalFeedValueAtPause = _threshold;
            }
        }

        /// <summary>
        /// Pausing sends three commands and then hands the switch tracing flag to
        /// Connection.SaveSignalFeed.
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            Pause(Command.ANALOG_OFF, Command.STOP_FEED, Command.HID_OFF);
            Connection.SaveSignalFeed(_switchtracingisenabled);
        }

        
        /// <summary>
        /// Stops the feed before asking the host to show the graph settings.
        /// </summary>
        private void GraphSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Pause(Command.STOP_FEED);
            OnChartTabSelection?.Invoke(this, new ChartTabSelectionArgs(ChartTabSelection.GRAPH_SETTINGS));
        }

        /// <summary>
        /// Pauses and then fills a save dialog with the stored profiles, preselecting the last used
        /// one. It saves the profile under a new or selected name, and optionally writes the
        /// settings to the device. Any exception is shown in a message dialog, and plotting always
        /// resumes at the end.
        /// </summary>
        private async void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Pause(Command.STOP_FEED, Command.HID_OFF);
            try
            {
                var saveDialog = new SaveProfileDialog(CurrentProfile) { Owner = Application.Current.MainWindow };
                // The list is emptied, or created if the dialog left it null, before it is filled
                // from the stored profiles.
                if (saveDialog.ProfileList != null)
                {
                    saveDialog.ProfileList.Clear();
                }
                else
                {
                    saveDialog.ProfileList = new ObservableCollection<KeyValuePair<string, int>>();
                }
                var savedProfiles = NeuroNodeProfileDao.RetrieveProfileList();
                var selectedProfileId = NeuroNodeProfileDao.GetLastUsedProfileId();
                
                foreach (var savedProfile in savedProfiles)
                {
                    var saveProfile = new KeyValuePair<string, int>(savedProfile.Name, savedProfile.Id);
                    // The working copy is left out of the choices, but the selection check below
                    // is separate, so it can still be the preselected entry.
                    if (savedProfile.Id!=Constants.WorkingCopyId)
                    {
                        saveDialog.ProfileList.Add(saveProfile);
                        
                    }
                    if (savedProfile.Id == selectedProfileId)
                    {
                        saveDialog.SelectedProfile = saveProfile;
                        saveDialog.PreSelectedProfile = saveProfile.Key;
                        saveDialog.ProfileState = CurrentProfileState;
                    }

                }

                if (saveDialog.ShowDialog() == true)
                {               
                    if (saveDialog.SaveProfile)
                    {
                        string profileName = string.Empty;
                        // A new profile name takes priority over the selected entry; an empty
                        // result skips the profile save.
                        if (saveDialog.NewProfileName!=null)
                            profileName = saveDialog.NewProfileName;
                        else
                            profileName = saveDialog.SelectedProfile.Key;
                        if (!string.IsNullOrEmpty(profileName))
                        {


                            NeuroNodeProfileDao.CreateOrUpdateProfile(profileName);
                           CurrentProfile = profileName;
                            // After a successful profile save the state is Clean.
                            CurrentProfileState = ProfileState.Clean;
                        }
                    }
                    if (saveDialog.SaveToDevice)
                    {
                        SaveSettings(true);
                        // Otherwise it pops saved twice when returning from the options menu
                        IsSavingSettings = true;
                    }
                    else
                    {
                        SaveSettings(false);
                    }
                }
            }
            catch (Exception ex)
            {
                _ = await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", ex.Message, MessageDialogStyle.Affirmative, null);
            }
            // Cleared before Play so that Play really resumes here, even after a device save set
            // the flag above.
            IsSavingSettings = false;
            
            Play();
        }

        /// <summary>
        /// Asks for confirmation before writing the settings to the device. On yes,
        /// IsSavingSettings stays set, so signal-loss checks are skipped and the next Play call
        /// only clears it.
        /// </summary>
        private async Task SaveSettingsInstantaneously()
        {
            var result = await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("SaveSettings"), ResourceProvider.Get("SaveSettingsConfirm"), MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = ResourceProvider.Get("Yes"), NegativeButtonText = ResourceProvider.Get("No") });

            if (result == MessageDialogResult.Affirmative)
            {
                SaveSettings(true);
                // Otherwise it pops saved twice when returning from the options menu
                IsSavingSettings = true;
            }
        }

        /// <summary>
        /// Writes to the device only when asked, but always raises OnGraphSettingsSaved.
        /// </summary>
        private void SaveSettings(bool saveToDevice)
        {
            if (saveToDevice)
            {
                NeuroNodeService.SaveSettings();
            }

            OnGraphSettingsSaved?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Tells the service to reset the resting level, then lets the host react.
        /// </summary>
        private void ZeroBaselineButton_Click(object sender, RoutedEventArgs e)
        {
            NeuroNodeService.ResetRestingLevel();
            OnAutoBaselineReset?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// An empty or null URI leaves the current battery image unchanged.
        /// </summary>
        private void UpdateBatteryImage(string uriString)
        {
            if (!string.IsNullOrEmpty(uriString))
            {
                BatteryImage.Source = new BitmapImage(new Uri(uriString, UriKind.Relative));
            }
        }

        /// <summary>
        /// Stores the device's maximum microvolts in the info object that ToMicrovolts passes to
        /// SignalFeedUtils.
        /// </summary>
        private void UpdateMaxMicrovolts(double max)
        {
            _neuroNodeInfo.MaxMicrovolts = max;
        }

        /// <summary>
        /// Each of these settings events reloads the profile for the current firmware series and
        /// reapplies it on the UI thread.
        /// </summary>
        private void OnAccelSettingsChanged(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                UpdateSettingsData(Connection.Preferences, profile);
            });
        }

        private void OnStaticSettingsChanged(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                UpdateSettingsData(Connection.Preferences, profile);
            });
        }

        private void OnModeChanged(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The cast throws if the event was raised with any other EventArgs type. The new
                // mode is stored before the profile is reloaded, so the reload sees it.
                var args = (ModeChangedEventArgs)e;
                NeuroNodeProfileDao.UpdateMode(args.Mode);
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                UpdateSettingsData(Connection.Preferences, profile);
                UpdateMode(profile);
            });
        }

        private void OnUpperLimitChanged(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                UpdateSettingsData(Connection.Preferences, profile);
            }); 
        }

        private void OnDynamicSettingsEnabledChanged(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var profile = NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());
                UpdateSettingsData(Connection.Preferences, profile);
            });
        }

        private void OnNeuroNodeInfoChanged(object sender, InfoChangedEventArgs e)
        {
            // A firmware version whose first letter is L (in either case) triggers a read of the
            // advanced settings. The non-empty check makes Substring(0, 1) safe.
            if (!string.IsNullOrEmpty(e.FirmwareVersion) && e.FirmwareVersion.Substring(0, 1).ToUpper().CompareTo("L") == 0)
            {
                Dispatcher.InvokeAsync(() => { NeuroNodeService.ReadAdvancedSettings(); });
            }
            // The battery image and maximum microvolts are refreshed on every info change; the
            // latter is looked up by the reported serial number.
            Dispatcher.InvokeAsync(() => { UpdateBatteryImage(NeuroNodeInfoService.BuildBatteryImageUriString()); });
            Dispatcher.InvokeAsync(() => { UpdateMaxMicrovolts(NeuroNodeInfoService.RetrieveMaxMicrovolts(e.SerialNumber)); });
        }

        /// <summary>
        /// Applies a profile to the screen. The mode flags are set first because UpdateMode, the
        /// upper limit choice and the axis helpers read them. UpdateYAxis runs before
        /// UpdateAccelData because the right axis falls back to YAxisMax when no accelerometer axis
        /// is shown.
        /// </summary>
        private void UpdateSettingsData(Preferences preferences, NeuroNodeProfile profile)
        {
            _firmwareVersionSeries = Connection.RetrieveFirmwareVersionSeries();

            NeuroNodeProfileDao.UpdateForFirmware(profile, _firmwareVersionSeries);

            // Each flag needs both device support and the profile setting; dynamic scaling needs
            // only the profile.
            _accelSwitchingIsEnabled = Connection.SupportsAccelSwitching() && profile.AccelSwitching;
            _dynamicScalingIsEnabled = profile.DynamicScaling;
            _switchtracingisenabled = Connection.SupportsSwitchTracing() && profile.SwitchTracing;
            
            UpdateMode(profile);

            // The upper limit comes from one of four profile fields, chosen by the accel switching
            // and dynamic scaling combination.
            if (_accelSwitchingIsEnabled)
            {
                if (_dynamicScalingIsEnabled)
                {
                    _upperlimit = profile.DynamicAccelUpperLimit;
                    Log.Debug("UpdateSettingsData: Spatial / dynamic, threshold { 0}, upper limit is { 1 }; sensitivity is { 2 }", profile.DynamicAccelThreshold, _upperlimit, profile.Sensitivity);
                  
                    
                }
                else
                {
                    _upperlimit = profile.StaticAccelUpperLimit;
                    Log.Debug("UpdateSettingsData: Spatial/static, threshold {0}, signal off {1}, upper limit {2}, sensitivity {3}", profile.StaticAccelThreshold, _upperlimit, profile.Sensitivity);
                }
            }
            else if (_dynamicScalingIsEnabled)
            {
                _upperlimit = profile.DynamicUpperLimit;
                Log.Debug("UpdateSettingsData: EMG/dynamic, threshold {0}, upper limit is {1}", profile.DynamicThreshold, _upperlimit, profile.Sensitivity);
            }
            else
            {
                _upperlimit = profile.StaticUpperLimit;
                Log.Debug("UpdateSettingsData: EMG/Static, threshold {0}, signal off {1}, upper limit {2}", profile.StaticThreshold, _upperlimit, _upperlimit);
            }

            _audioSignalEnabled = profile.AudioSignal;
            _visualSignalEnabled = profile.VisualSignal;

            UpdateZeroBaseLineButton(profile.AutoBaseline);

            BuildYAxisRightMax(profile);

            // UpdateYAxis also reloads the accel switching flag from the DAO.
            UpdateYAxis(preferences, profile);  // Sets the ymax of the lefthand y-axis, has no effect on ticks

            // Set the labels on the left and right
            FormatYAxis(preferences, profile);
            FormatYAxisRight(profile);


            UpdateAccelData(profile);

            _accelSensitivity = profile.Sensitivity;

            // The axis properties are plain auto-properties, so bindings only see their new values
            // after these notifications.
            OnPropertyChanged(nameof(YAxisMax));
            OnPropertyChanged(nameof(YAxisRightMax));
            OnPropertyChanged(nameof(YAxisRightMin));
            OnPropertyChanged(nameof(YAxisFormatter));
            OnPropertyChanged(nameof(YAxisRightFormatter));
        }

        /// <summary>
        /// In accel switching mode the label always reads as spatial. Otherwise an empty mode or
        /// "032" shows the EMG label, and any other mode shows the "other" label with the mode code
        /// and the microvolts unit.
        /// </summary>
        private void UpdateMode(NeuroNodeProfile profile)
        {
            if (_accelSwitchingIsEnabled)
            {
                ModeLabel.Content = ResourceProvider.Get("SpatialSignal");
                return;
            }
            if (string.IsNullOrEmpty(profile.Mode) || profile.Mode.Length < 1 || profile.Mode == "032")
            {
                ModeLabel.Content = ResourceProvider.Get("EMGSignal");
            }
            else
            {
                ModeLabel.Content = ResourceProvider.Get("OtherSignal") + " " + profile.Mode + " (" + ResourceProvider.Get("Microvolts") + ")";
            }
        }

        /// <summary>
        /// In accel switching mode the maximum comes from SpatialYAxisMax, with 0 treated as 1000
        /// and the value divided by 1000, so 2000 gives 2. In EMG mode it is the profile's
        /// YAxisMax. Either way the result is at least 0.1.
        /// </summary>
        private void UpdateYAxis(Preferences preferences, NeuroNodeProfile profile)
        {
            _accelSwitchingIsEnabled = NeuroNodeProfileDao.AccelSwitchingIsEnabled();

            // All values are based on mV regardless of what units are displayed, 1000 = 1.0G
            var yAxisValue = _accelSwitchingIsEnabled ? (profile.SpatialYAxisMax == 0 ? 1000 : profile.SpatialYAxisMax) / 1000 : Math.Max(profile.YAxisMax, 0.1);
            YAxisMax = Math.Max(yAxisValue, 0.1); 
        }

        /// <summary>
        /// Sets legend and stroke visibility for each accelerometer trace from the profile. Hidden
        /// traces keep their series but get a transparent stroke. The activity and average legends
        /// are always hidden. It also sets the right axis range and decides whether the upper limit
        /// trace is drawn.
        /// </summary>
        private void UpdateAccelData(NeuroNodeProfile profile)
        {
            _firmwareVersionSeries = Connection.RetrieveFirmwareVersionSeries();
            var xColorVisibility = profile.ShowX ? Visibility.Visible : Visibility.Hidden;
            var yColorVisibility = profile.ShowY ? Visibility.Visible : Visibility.Hidden;
            var zColorVisibility = profile.ShowZ ? Visibility.Visible : Visibility.Hidden;
            var accelActivityVisibility = Visibility.Hidden;
            var accelAverageVisibility = Visibility.Hidden;
            var switchTracingVisibility = _switchtracingisenabled ? Visibility.Visible : Visibility.Hidden;
            var accelDeltaVisibility = profile.DeltaActivity ? Visibility.Visible : Visibility.Hidden;

            XColor.Visibility = XLabel.Visibility = xColorVisibility;
            YColor.Visibility = YLabel.Visibility = yColorVisibility;
            ZColor.Visibility = ZLabel.Visibility = zColorVisibility;
            AccelActivityColor.Visibility = AccelActivityLabel.Visibility = accelActivityVisibility;
            AccelAverageColor.Visibility = AccelAverageLabel.Visibility = accelAverageVisibility;
            AccelDeltaColor.Visibility = AccelDeltaLabel.Visibility = accelDeltaVisibility;
            SwitchTracingColor.Visibility = SwitchTracingLabel.Visibility = switchTracingVisibility;
            
            // Each visible trace gets a new brush converted from its hex constant.
            AccelAverage.Stroke = _switchtracingisenabled ? (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_SWITCHTRACING) : Brushes.Transparent;
            AccelX.Stroke = profile.ShowX ? (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_XCOORD) : Brushes.Transparent;
            AccelY.Stroke = profile.ShowY ? (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_YCOORD) : Brushes.Transparent;
            AccelZ.Stroke = profile.ShowZ ? (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_ZCOORD) : Brushes.Transparent;
            AccelDelta.Stroke = profile.DeltaActivity ? (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_ACCELDELTA) : Brushes.Transparent;

            YAxisRightMax = BuildYAxisRightMax(profile);
            // The range is symmetric when any axis is shown; at sensitivity 2 it runs from -10 to
            // 10, and with no axis shown from 0 to YAxisMax.
            YAxisRightMin = AnyAccelValuesShown(profile) ? -YAxisRightMax : 0;

            Log.Debug("YAxisRightMax / YAxisRightMin is " + YAxisRightMax + " / " + YAxisRightMin);

            // The upper limit trace and its legend appear only with device support, the
            // application setting enabled and an AdvancedSwitch value of 3 or 4. Value 4 uses the
            // second-switch label instead of the upper-limit label.
            if (Connection.SupportsAdvancedSwitching() && Settings.Default.AdvancedSwitchingEnabled)
            {
                if (profile.AdvancedSwitch == 3 || profile.AdvancedSwitch == 4)
                {
                    if (profile.AdvancedSwitch == 3)
                    {
                        UpperLimitLabel.Content = ResourceProvider.Get("UpperLimit");
                        
                    }
                    else
                    {
                        UpperLimitLabel.Content = ResourceProvider.Get("SecondSwitch");
                      
                    }
                    UpperLimitLabel.Visibility = Visibility.Visible;
                    UpperLimitColor.Visibility = Visibility.Visible;
                    UpperLimit.Stroke = (SolidColorBrush)new BrushConverter().ConvertFrom(COLOR_UPPERLIMIT);
                    
                }
                else
                {
                    UpperLimitLabel.Visibility = Visibility.Hidden;
                    UpperLimitColor.Visibility = Visibility.Hidden;
                    UpperLimit.Stroke = Brushes.Transparent;
                    
                }
            }
            else
            {
                UpperLimitLabel.Visibility = Visibility.Hidden;
                UpperLimitColor.Visibility = Visibility.Hidden;
                
                UpperLimit.Stroke = Brushes.Transparent;
                
            }
        }

        private bool AnyAccelValuesShown(NeuroNodeProfile settings)
        {
            return settings.ShowX || settings.ShowY || settings.ShowZ;
        }

        /// <summary>
        /// When any axis is shown, the maximum is 5 for sensitivity 1, 10 for sensitivity 2 and 2.5
        /// otherwise. With no axis shown it mirrors YAxisMax so both axes share one scale.
        /// </summary>
        private double BuildYAxisRightMax(NeuroNodeProfile settings)
        {
            if (AnyAccelValuesShown(settings))
            {
                switch (settings.Sensitivity)
                {
                    case 1:
                        return 5.0;
                    case 2:
                        return 10.0;

                    default:
                        return 2.5;
                }
            }
            return YAxisMax;
        }

        /// <summary>
        /// Above 30 the step is Math.Round(max / 50) * 10, so 200 gives 40. Math.Round rounds
        /// halves to even, so 125 gives 2.5, then 2, then 20. At 30 or below the step is
        /// Math.Round(max / 5), so 12 gives 2.
        /// </summary>
        private double BuildEmgSeparatorStep(double yAxisMax)
        {
            if (yAxisMax > 30.0)
            {
                return Math.Round(yAxisMax / 50.0) * 10.0;
            }
            return Math.Round(yAxisMax / 5.0);
        }

        /// <summary>
        /// SpatialYAxisMax is in milli-Gs, and the step is in Gs. From 500 up it is Math.Round(max
        /// / 500) / 10, so 2000 gives 0.4; below 500 it is max / 5000, so 250 gives 0.05.
        /// </summary>
        private double BuildAccelSeparatorStep(Preferences preferences, NeuroNodeProfile profile)
        {
            if (profile.SpatialYAxisMax >= 500)
            {
                return Math.Round(profile.SpatialYAxisMax / 500.0) / 10.0;
            }
            return profile.SpatialYAxisMax / 5000.0;
        }

        /// <summary>
        /// Smaller spatial ranges get more decimals: one from 500, two from 200, three below 200.
        /// The "#" pattern drops a leading zero, so 0.5 shows as ".5". EMG labels are whole
        /// numbers.
        /// </summary>
        private void FormatYAxis(Preferences preferences, NeuroNodeProfile profile)
        {
            
            if (profile.AccelSwitching)
            {
                if (profile.SpatialYAxisMax >= 500)
                {
                    YAxisFormatter = value => string.Format("{0:#.0}", value);
                }
                else if (profile.SpatialYAxisMax >= 200)
                {
                    YAxisFormatter = value => string.Format("{0:#.00}", value);
                }
                else
                {
                    YAxisFormatter = value => string.Format("{0:#.000}", value);
                }
                YAxis.Separator.Step = BuildAccelSeparatorStep(preferences, profile);
                Log.Debug("Spatial Y Axis Separator is " + YAxis.Separator.Step);
            }
            else
            {
                YAxisFormatter = value => string.Format("{0:0}", value);
                YAxis.Separator.Step = BuildEmgSeparatorStep(profile.YAxisMax);
                Log.Debug("EMG Y Axis Separator is " + YAxis.Separator.Step);
            }
        }

        /// <summary>
        /// With accelerometer axes shown, separators fall every 0.5 but only values in the
        /// sensitivity's label list get text, padded to two digits: 2 shows as "02" and -4 as
        /// "-04". The other modes match the left axis rules.
        /// </summary>
        private void FormatYAxisRight(NeuroNodeProfile profile)
        {
            if (AnyAccelValuesShown(profile))
            {
                // Multiples of 0.5 are exact in double, so the Contains check matches the integer
                // label values exactly.
                YAxisRightFormatter = value =>
                    YAxisRightLabels(profile).Contains(value) ? string.Format("{0:00}", value) : "";
                YAxisRight.Separator.Step = 0.5;
                Log.Debug("Spatial Y Axis Right Separator with accel values is " + YAxisRight.Separator.Step);
            }
            else if (profile.AccelSwitching)
            {
                YAxisRight.Separator.Step = BuildAccelSeparatorStep(Connection.Preferences, profile);
                Log.Debug("Spatial Y Axis Right Separator is " + YAxisRight.Separator.Step);
                if (profile.SpatialYAxisMax >= 500)
                {
                    YAxisRightFormatter = value => string.Format("{0:#.0}", value);
                }
                else if (profile.SpatialYAxisMax >= 200)
                {
                    YAxisRightFormatter = value => string.Format("{0:#.00}", value);
                }
                else
                {
                    YAxisRightFormatter = value => string.Format("{0:#.000}", value);
                }
                Log.Debug("Spatial Y Axis Right Separator is " + YAxisRight.Separator.Step);
            }
            else
            {
                YAxisRightFormatter = value => string.Format("{0:0}", value);
                YAxisRight.Separator.Step = BuildEmgSeparatorStep(profile.YAxisMax);
                Log.Debug("EMG Y Axis Right Separator is " + YAxisRight.Separator.Step);
            }
        }

        /// <summary>
        /// Each list stays within the matching right axis maximum: ±4 within 5, ±9 within 10 and ±2
        /// within 2.5.
        /// </summary>
        private List<double> YAxisRightLabels(NeuroNodeProfile settings)
        {
            switch (settings.Sensitivity)
            {
                case 1:
                    return new List<double> { -4, -2, 0, 2, 4 };
                case 2:
                    return new List<double> { -9, -6, -3, 0, 3, 6, 9 };
                default:
                    return new List<double> { -2, -1, 0, 1, 2 };
            }
        }

        /// <summary>
        /// Disposes each of the nine chart value collections created in the constructor.
        /// </summary>
        public void Dispose()
        {
			UpperLimitChartValues.Dispose();
            ThresholdChartValues.Dispose();
            AmplitudeChartValues.Dispose();
            SignalOffChartValues.Dispose();
            AccelXChartValues.Dispose();
            AccelYChartValues.Dispose();
            AccelZChartValues.Dispose();
            AccelAverageChartValues.Dispose();
            AccelDeltaChartValues.Dispose();
        }
        /// <summary>
        /// These three preview handlers mark every key as handled, so keys pressed while these
        /// buttons have focus never reach them.
        /// </summary>
        private void SaveSettingsButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void PlayButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void PauseButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Stops the feed before asking the host to show the profile screen.
        /// </summary>
        private void ProfileButton_OnClick(object sender, RoutedEventArgs e)
        {
            Pause(Command.STOP_FEED);
            OnChartTabSelection?.Invoke(this, new ChartTabSelectionArgs(ChartTabSelection.PROFILE));
        }



        private async void Autocalibrate(object sender, RoutedEventArgs e)
        {
           
            // if telemetry is enabled
            BtnAutocalibrate.IsEnabled = false;
            // The button is disabled first to block repeat clicks. With telemetry recording on,
            // the user must confirm. Declining re-enables the button and stays on this screen,
            // while accepting pauses and hands the switch tracing flag to SaveSignalFeed. Without
            // telemetry it just pauses. On the paths that go on to calibration the button stays
            // disabled until OnVisibilityChanged sets it again.
            if (Connection.RecordTelemetry)
            {
               
                var settings = new MetroDialogSettings
                {
                    AffirmativeButtonText = ResourceProvider.Get("Yes").ToUpper(),
                    NegativeButtonText = ResourceProvider.Get("No").ToUpper()
                };
                var autocalibrate = await DialogManager.ShowMessageAsync((MetroWindow)System.Windows.Application.Current.MainWindow, ResourceProvider.Get("TelemetryOn"), ResourceProvider.Get("TurnOffTelemetryPrompt"),
                    MessageDialogStyle.AffirmativeAndNegative, settings);
                if (autocalibrate == MessageDialogResult.Affirmative)
                {
                    
                    Pause(Command.ANALOG_OFF, Command.STOP_FEED, Command.HID_OFF);
                    NeuroNodeProfileDao.RetrieveAllSettings(Connection.RetrieveFirmwareVersionSeries());

                    Connection.SaveSignalFeed(_switchtracingisenabled);
                    
                }
                else
                {
                    BtnAutocalibrate.IsEnabled = true;
                    return;
                }
            }
            else
            {
             
                Pause(Command.ANALOG_OFF, Command.STOP_FEED, Command.HID_OFF);
            }

            // Reached only when calibration goes ahead; the host then switches to the calibration
            // tab.
            OnChartTabSelection?.Invoke(this, new ChartTabSelectionArgs(ChartTabSelection.CALIBRATE));

        }


        /// <summary>
        /// Changes signal-on through the settings screen and then always notifies the main window.
        /// While paused, the new line is previewed at once, because no feed is updating the traces
        /// then. In dynamic mode only the threshold moves, by the setting's change since the pause;
        /// in static mode both lines take the settings screen values.
        /// </summary>
        private void SignalOnPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {


            if (_dynamicScalingIsEnabled)
            {
                SettingsScreen.DynamicSignalOnPlusAction();
                if (IsPaused)
                {
                    // The preview value is the snapshot plus the change in the setting since the
                    // pause. The signal-off line is left alone because useSignalOff is false.
                    UpdateThresholdTraces(_dynamicSignalOnSignalFeedValueAtPause +
                                          (SettingsScreen.DynamicSignalOn.Value - _dynamicSignalOnSettingValueAtPause),
                        0, false);
                }
            }
            else
            {
                SettingsScreen.StaticSignalOnPlusAction();
                if (IsPaused)
                {
                    UpdateThresholdTraces(SettingsScreen.StaticSignalOn.Value, SettingsScreen.StaticSignalOff.Value,
                        true);
                }
            }
            MainWindow.UpdateThresholdSettings();
        }

        /// <summary>
        /// Mirror of SignalOnPlus_Click for decreasing signal-on, with the same paused preview
        /// rules.
        /// </summary>
        private void SignalOnMinus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_dynamicScalingIsEnabled)
            {
                SettingsScreen.DynamicSignalOnMinusAction();
                if (IsPaused)
                {
                    UpdateThresholdTraces(_dynamicSignalOnSignalFeedValueAtPause +
                                          (SettingsScreen.DynamicSignalOn.Value - _dynamicSignalOnSettingValueAtPause),
                        0, false);
                }
            }
            else
            {
                SettingsScreen.StaticSignalOnMinusAction();
                if (IsPaused)
                {
                    UpdateThresholdTraces(SettingsScreen.StaticSignalOn.Value, SettingsScreen.StaticSignalOff.Value,
                        true);
                }
            }
                
            MainWindow.UpdateThresholdSettings();
        }

        /// <summary>
        /// In dynamic mode signal-off changes without any preview, while static mode previews both
        /// lines when paused. The main window is notified in both cases.
        /// </summary>
        private void SignalOffPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_dynamicScalingIsEnabled)
            {
                SettingsScreen.DynamicSignalOffPlusAction();
               
            }
            else
            {
                SettingsScreen.StaticSignalOffPlusAction();
                if (IsPaused)
                {
                    UpdateThresholdTraces(SettingsScreen.StaticSignalOn.Value, SettingsScreen.StaticSignalOff.Value,
                        true);
                }
            }
            MainWindow.UpdateThresholdSettings();
        }

        /// <summary>
        /// Mirror of SignalOffPlus_Click for decreasing signal-off.
        /// </summary>
        private void SignalOffMinus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_dynamicScalingIsEnabled)
            {
                SettingsScreen.DynamicSignalOffMinusAction();
                
            }
            else
            {
                SettingsScreen.StaticSignalOffMinusAction();
                if (IsPaused)
                {
                    UpdateThresholdTraces(SettingsScreen.StaticSignalOn.Value, SettingsScreen.StaticSignalOff.Value,
                        true);
                }
            }
            MainWindow.UpdateThresholdSettings();
        }
    }
}
