/*
 * Runs a timed auto-calibration session on a WPF screen. It finds CSV instruction files in a
 * per-user folder, validates the chosen one, expands it into a 50 ms grid of prompts, counts down
 * about five seconds, and then steps through the grid on a 100 ms timer measured against a
 * stopwatch. When the stopwatch passes the file's last time, it stops the feed, has the connection
 * save the calibration, derives signal-on and signal-off values, checks them, and raises
 * CalibrationSuccess or CalibrationFailed. ValidateInstructionFile must run before
 * ReadInstructionFile, because it sets the column count and seconds mode that reading relies on.
 * UpdateSettings later turns the last accepted result into a profile and sends it to the device,
 * while CurrentCalibrationStatus decides which buttons are enabled at each stage.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using NeuroNodeController.Localization.Extensions;
using NeuroNodeController.UI.Models;
using NeuroNodeController.UI.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace NeuroNodeController.UI.UserControls
{
    public partial class CalibrateScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These services are assigned from outside after construction. Connection must be set
        /// before the control first renders, because OnRender subscribes to its InfoChanged event.
        /// </summary>
        public INeuroNodeService NeuroNodeService { get; set; }
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeInfoService NeuroNodeInfoService { get; set; }

        /// <summary>
        /// Holds the MaxMicrovolts value that OnNeuroNodeInfoChanged keeps current and that
        /// ToMicrovolts converts with.
        /// </summary>
        private NeuroNodeInfo _neuroNodeInfo = new NeuroNodeInfo();

        /// <summary>
        /// Raised by ValidateCalibrationResults only after every check passes and
        /// LatestAutoCalibrationResult has been stored.
        /// </summary>
        public event EventHandler<System.EventArgs> CalibrationSuccess;
        /// <summary>
        /// Raised by ValidateCalibrationResults when the first failing check is found, just before
        /// it returns that check's message.
        /// </summary>
        public event EventHandler<System.EventArgs> CalibrationFailed;

        private CalibrationStatus _calibrationStatus;
        public CalibrationStatus CurrentCalibrationStatus
        {
            get => _calibrationStatus;
            // Start is enabled in ValidFile, Finished and FinishedWithErrors. Cancel and Done are
            // enabled only in Processing, so Countdown and None disable all three buttons. The
            // change event fires even when the value is unchanged.
            set
            {
                _calibrationStatus = value;
                OnPropertyChanged("CurrentCalibrationStatus");
                StartButton.IsEnabled = value == CalibrationStatus.ValidFile || value == CalibrationStatus.Finished || value == CalibrationStatus.FinishedWithErrors;
                BtnCancel.IsEnabled = BtnDone.IsEnabled = value == CalibrationStatus.Processing;
            }
        }

        private AutoCalibrationResult _latestAutocalibrationResult;
        /// <summary>
        /// Set only when ValidateCalibrationResults accepts a result. BuildSettings reads it, so
        /// UpdateSettings needs a successful calibration first.
        /// </summary>
        public AutoCalibrationResult LatestAutoCalibrationResult
        {
            get => _latestAutocalibrationResult;
            set
            {
                _latestAutocalibrationResult = value;
                OnPropertyChanged("LatestAutoCalibrationResult");
            }
        }

        /// <summary>
        /// Stays null until InitFiles first runs. InitFiles uses that null to decide whether to
        /// scan the folder.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> _instructionFileList;
        /// <summary>
        /// Each pair holds the file name as Key and the full path as Value. Only Value is read or
        /// validated.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> InstructionFileList
        {
            get => _instructionFileList;
            set
            {
                _instructionFileList = value;
                OnPropertyChanged("InstructionFileList");
            }
        }

        private AdvancedSwitchingMode _advancedSwitch;
        public AdvancedSwitchingMode AdvancedSwitch
        {
            get => _advancedSwitch;
            // Raises a change only when the mode differs. BuildSettings uses it to pick the Y-axis
            // multiplier.
            set
            {
                if (_advancedSwitch != value)
                {
                    _advancedSwitch = value;
                    OnPropertyChanged("AdvancedSwitch");
                }
            }
        }

        /// <summary>
        /// True when time cells are plain seconds rather than HH:mm:ss.fff. ValidateInstructionFile
        /// and GetLastInstruction set it, and ReadInstructionFile reads it to choose how to parse
        /// each row.
        /// </summary>
        private bool _isSecondsOnly = false;

        private List<CalibrationInstruction> _instructions;
        /// <summary>
        /// Header column count recorded by ValidateInstructionFile. With 2, ReadInstructionFile
        /// builds 3-2-1 countdown prompts before each switch-on. With 3, it takes the prompt text
        /// from the third column.
        /// </summary>
        private int _numberOfInstructionColumns = 2;
        /// <summary>
        /// Index of the next grid entry the timer has not yet shown. It is reset to 0 at playback
        /// start.
        /// </summary>
        private int _thisInstruction = 0;
        /// <summary>
        /// Localized prompt texts, reloaded from ResourceProvider at each start.
        /// </summary>
        private string _startKeyword;
        private string _activateKeyword;
        private string _releaseKeyword;
        private string _holdKeyword;
        /// <summary>
        /// Grid length captured at playback start, which bounds the catch-up loop in
        /// dispatcherTimer_Tick.
        /// </summary>
        private int _totalInstructions;
        /// <summary>
        /// Starts as an empty string because the ElapsedTime setter calls CompareTo on it and would
        /// fail on null.
        /// </summary>
        private string _elapsedTime = string.Empty;
        private string _totalTime = string.Empty;
        /// <summary>
        /// Time of the file's last line. It sets the grid length, the TotalTime text and the moment
        /// dispatcherTimer_Tick ends the session.
        /// </summary>
        private TimeSpan _lastInstruction;
        private string _nextActivate;
        private NeuroNodeProfile _profile;
        private bool _accelSwitchingIsEnabled;
        private bool _dynamicScalingIsEnabled;

        /// <summary>
        /// Local time at which playback began. It is handed to SaveCalibration along with the grid.
        /// </summary>
        private DateTime TimerStart { get; set; }

        private string _remainingTimeString;

        private KeyValuePair<string, string> _instructionFileName;
        public KeyValuePair<string, string> InstructionFileName
        {
            get => _instructionFileName;

            // Acts only when no path is stored yet or the new path differs. Setting the same file
            // again therefore neither revalidates nor shows a second error dialog.
            set
            {
                if (string.IsNullOrEmpty(_instructionFileName.Value) || _instructionFileName.Value.CompareTo(value.Value) != 0)
                {
                    _instructionFileName = value;
                    OnPropertyChanged("InstructionFileName");
                    // An empty path is stored without validation and leaves the status as it was.
                    if (!string.IsNullOrEmpty(value.Value))
                    {
                        string retVal = ValidateInstructionFile(value.Value);
                        if (string.IsNullOrEmpty(retVal))
                        {
                            CurrentCalibrationStatus = CalibrationStatus.ValidFile;
                        }
                        else
                        {
                            CurrentCalibrationStatus = CalibrationStatus.None;
                            // The dialog task is discarded, so the setter returns at once while
                            // the message is still showing.
                            _ = DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", retVal, MessageDialogStyle.Affirmative, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by UpdateSettings and BuildSettings to read and write profiles. It must be assigned
        /// before UpdateSettings is called.
        /// </summary>
        public NeuroNodeController.Data.Interfaces.INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public CalibrateScreen()
        {
            InitializeComponent();
            // Binds the XAML to this control's own properties. InitSettings must follow
            // InitializeComponent, because the status setter touches the named buttons.
            DataContext = this;
            InitSettings();

        }

        public void InitSettings()
        {
            // Status None disables Start, Cancel and Done until a valid file is chosen.
            CurrentCalibrationStatus = CalibrationStatus.None;
        }

        public string ElapsedTime
        {
            get
            {
                return _elapsedTime;
            }
            set
            {
                // Ticks arrive every 100 ms but the mm:ss text changes about once a second.
                // Skipping equal values avoids nine redundant change notifications out of ten.
                if (_elapsedTime.CompareTo(value) != 0)
                {
                    _elapsedTime = value;
                    OnPropertyChanged("ElapsedTime");
                }
            }
        }
        public string TotalTime
        {
            get
            {
                return _totalTime;
            }
            // Holds the mm:ss text of the last instruction time; for example, 95.5 seconds shows
            // as "01:35".
            set
            {
                _totalTime = value;
                OnPropertyChanged("TotalTime");
            }
        }

        public bool AccelSwitchingIsEnabled
        {
            get => _accelSwitchingIsEnabled;
            // Chooses spatial rather than EMG mode in ValidateCalibrationResults, and three rather
            // than two decimals in the shown figures.
            set
            {
                _accelSwitchingIsEnabled = value;
                OnPropertyChanged("AccelSwitchingIsEnabled");
            }
        }

        public bool DynamicScalingIsEnabled
        {
            get => _dynamicScalingIsEnabled;
            set
            {
                _dynamicScalingIsEnabled = value;
                OnPropertyChanged("DynamicScalingIsEnabled");
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // Removing before adding keeps exactly one handler attached, even though rendering can
            // happen many times.
            Connection.InfoChanged -= OnNeuroNodeInfoChanged;
            Connection.InfoChanged += OnNeuroNodeInfoChanged;
        }

        public void InitFiles()
        {
            // Collects file entries before de-duplication, then copies them into
            // InstructionFileList.
            List<KeyValuePair<string, string>> dataSource = new List<KeyValuePair<string, string>>();
            // Start is disabled while files are loaded. It is re-enabled below only if the
            // selected file validates.
            CurrentCalibrationStatus = CalibrationStatus.None;

            // The folder is scanned only on the first call. Later calls reselect the first listed
            // file and validate it again.
            if (InstructionFileList == null)
            {
                InstructionFileList = new ObservableCollection<KeyValuePair<string, string>>();
                try
                {
                    // A per-user folder under LocalApplicationData. The default file shipped
                    // beside the executable is copied there once, only if no copy already exists,
                    // so an existing copy is never overwritten.
                    string customFileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NeuroNodeController", "Autocalibration");
                    string defaultFile = Path.Combine(System.Windows.Forms.Application.StartupPath, "Autocalibration", "autocalibrate.csv");
                    string customFile = Path.Combine(customFileDirectory, "autocalibrate.csv");

                    if (!Directory.Exists(customFileDirectory))
                    {
                        Directory.CreateDirectory(customFileDirectory);
                    }

                    if (!File.Exists(customFile))
                    {
                        if (File.Exists(defaultFile))
                        {
                            File.Copy(defaultFile, customFile);
                        }
                    }

                    DirectoryInfo files = new DirectoryInfo(customFileDirectory);
                    // The pattern is matched case-insensitively on Windows, so the copied
                    // autocalibrate.csv is found. Subfolders are searched too, and the first match
                    // becomes the selection if none exists yet.
                    foreach (FileInfo myfile in files.GetFiles("Autocalibrate*.csv", System.IO.SearchOption.AllDirectories))
                    {
                        var calibrationInstructionListKeyValue = new KeyValuePair<string, string>(myfile.Name, myfile.FullName);
                        dataSource.Add(calibrationInstructionListKeyValue);
                        if (string.IsNullOrEmpty(InstructionFileName.Value))
                        {
                            InstructionFileName = calibrationInstructionListKeyValue;
                        }
                    }
                    // Keeps the first file found for each name, so same-named files in different
                    // subfolders show up once.
                    dataSource = dataSource.GroupBy(s => s.Key).Select(grp => grp.FirstOrDefault()).ToList();
                    foreach (var item in dataSource)
                    {
                        InstructionFileList.Add(item);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Reselects the first entry. If it is the same path, the setter does nothing, which is
            // why the file is validated explicitly below.
            if (InstructionFileList != null && InstructionFileList.Count > 0)
            {
                InstructionFileName = InstructionFileList[0];
            }

            // Validating here makes the status match the selected file even when the setter above
            // skipped its own check.
            if (!string.IsNullOrEmpty(InstructionFileName.Value))
            {
                string retVal = ValidateInstructionFile(InstructionFileName.Value);
                if (string.IsNullOrEmpty(retVal))
                {
                    CurrentCalibrationStatus = CalibrationStatus.ValidFile;
                }
                else
                {
                    CurrentCalibrationStatus = CalibrationStatus.None;
                    _ = DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", retVal, MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Builds one entry per 50 ms from zero up to the last instruction's second, then writes
        /// each file row onto the entry whose time matches. For example, a last time of 10.0 s
        /// gives 10 seconds × 20 entries = 200 blank entries. Row times that are not on a 50 ms
        /// step, or that fall beyond the grid, match nothing and are dropped. Any exception shows a
        /// dialog and returns the entries built so far.
        /// </summary>
        private async Task<List<CalibrationInstruction>> ReadInstructionFile(string filepath)
        {
            TimeSpan interval = new TimeSpan();
            List<CalibrationInstruction> records = new List<CalibrationInstruction>();
            
            string timeFormat = "HH\\:mm\\:ss.fff";
            // Reset so the seconds mode comes only from GetLastInstruction below.
            _isSecondsOnly = false;
            double seconds = 0;
            int switchVal;
            int previousSwitch = 0;
            int totalInstructions = 0;

            try
            {
                string[] lines = File.ReadAllLines(filepath);
                if (lines.Length > 1)
                {
                    // Passing the field as the out argument lets GetLastInstruction set seconds
                    // mode from the last line before any row is parsed.
                    _lastInstruction = GetLastInstruction(lines[lines.Length - 1], timeFormat, out _isSecondsOnly);
                }
                // Runs while i is below the total seconds, so a fractional last time adds a whole
                // extra second. For example, 10.5 s gives i = 0…10, that is 11 × 20 = 220 entries.
                // A zero time gives an empty grid.
                for (int i = 0; i < _lastInstruction.TotalSeconds; i++)
                {
                    for (int s = 0; s < 1000; s = s + 50)
                    {
                        TimeSpan span = new TimeSpan(0, 0, 0, i, s);
                        records.Add(new CalibrationInstruction { Span = span, Switch = 0, Display = string.Empty });
                        totalInstructions++;
                    }
                }

                // Starts at 1 to skip the header row.
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] row = lines[i].Split(',');
                    if (_isSecondsOnly)
                    {
                        if (double.TryParse(row[0], out seconds))
                        {
                            interval = TimeSpan.FromSeconds(seconds);
                        }
                    }
                    else
                    {
                        // Rows whose time will not parse are skipped in this mode.
                        if (!DateTime.TryParseExact(row[0], timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                        {
                            continue;
                        }
                        // With no date in the text, TryParseExact fills in the current date, so
                        // these ticks carry a large day count. The match below compares only
                        // hours, minutes, seconds and milliseconds, which ignores it.
                        interval = TimeSpan.FromTicks(time.Ticks);
                    }
                    // A non-integer switch cell counts as 0.
                    if (!int.TryParse(row[1], out switchVal))
                    {
                        switchVal = 0;
                    }
                    // Matches on the time's components rather than on whole spans, so the date
                    // part from the parse above does not prevent a match.
                    int recordIndex = records.FindIndex(tt => tt.Span.Hours == interval.Hours && tt.Span.Minutes == interval.Minutes && tt.Span.Seconds == interval.Seconds && tt.Span.Milliseconds == interval.Milliseconds);
                    if (recordIndex >= 0)
                    {
                        switch (_numberOfInstructionColumns)
                        {
                            case 2:
                                records[recordIndex].Switch = switchVal;
                                // "0" marks a file-driven entry, whose prompt the timer derives
                                // from Switch rather than showing Display as text.
                                records[recordIndex].Display = "0";
                                // Only a rising edge from 0 to 1 gets a countdown. previousSwitch
                                // changes only on matched rows, so unmatched rows do not break the
                                // edge.
                                if (switchVal == 1 && previousSwitch == 0)
                                {
                                    // Marks the 60 entries (3 s) before the switch-on as "3", "2",
                                    // "1", in 20-entry bands. For a switch-on at index 200 (10.0
                                    // s), indices 140–159 show 3, 160–179 show 2 and 180–199 show
                                    // 1. Each band is skipped if too few entries come before it.
                                    // Only Display is overwritten here, and Switch is kept.
                                    if (recordIndex >= 60)
                                    {
                                        for (int j = 41; j <= 60; j++)
                                        {
                                            records[recordIndex - j].Display = "3";
                                        }
                                    }

                                    if (recordIndex >= 40)
                                    {
                                        for (int j = 21; j <= 40; j++)
                                        {
                                            records[recordIndex - j].Display = "2";
                                        }
                                    }

                                    if (recordIndex >= 20)
                                    {
                                        for (int j = 1; j <= 20; j++)
                                        {
                                            records[recordIndex - j].Display = "1";
                                        }
                                    }
                                }
                                previousSwitch = switchVal;
                                break;
                            // In three-column files the third cell becomes the prompt text and no
                            // countdown is added. Any other column count leaves matched entries
                            // blank.
                            case 3:
                                records[recordIndex].Switch = switchVal;
                                records[recordIndex].Display = row[2];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", ex.Message, MessageDialogStyle.Affirmative, null);
            }

            return records;
        }

        /// <summary>
        /// Reads the time of the file's last line. A plain number switches on seconds mode;
        /// otherwise HH:mm:ss.fff is parsed, and text that will not parse yields zero, which leads
        /// to an empty grid. With the field passed by the caller as the out argument, assigning the
        /// field also assigns the out value.
        /// </summary>
        private TimeSpan GetLastInstruction(string lastline, string format, out bool IsSecondsOnly)
        {
            IsSecondsOnly = false;
            double seconds = 0;
            string[] row = lastline.Split(',');
            DateTime time = DateTime.MinValue;
            TimeSpan retVal = TimeSpan.FromSeconds(seconds);

            if (double.TryParse(row[0], out seconds))
            {
                _isSecondsOnly = true;
                return TimeSpan.FromSeconds(seconds);
            }

            if (!_isSecondsOnly || seconds <= 0)
            {
                if (!DateTime.TryParseExact(row[0], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return retVal;
                }
                // Rebuilds the span from the time fields only, dropping the date. For example,
                // "00:01:30.500" gives 1 min 30.5 s once the minutes are added below.
                retVal = new TimeSpan(0, time.Hour, 0, time.Second, time.Millisecond);
                if (time.Minute > 0)
                {
                    retVal = retVal.Add(TimeSpan.FromMinutes(time.Minute));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns an empty string when the file is usable and a message otherwise. As side
        /// effects, it records the header column count and sets seconds mode if any data row has a
        /// numeric time.
        /// </summary>
        private string ValidateInstructionFile(string filepath)
        {
            _isSecondsOnly = false;
            double seconds;
            string timeFormat = "HH\\:mm\\:ss.fff";
            DateTime time = DateTime.MinValue;
            int switchVal;
            try
            {
                if (!File.Exists(filepath))
                {
                    return $"File {filepath} not found";
                }
                string[] lines = File.ReadAllLines(filepath);

                // A header plus at least one data row is required.
                if (lines == null || lines.Length < 2)
                {
                    return "Not enough information in Instruction file";
                }
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] row = lines[i].Split(',');
                    if (i == 0)
                    {
                        _numberOfInstructionColumns = row.Length;
                        if (_numberOfInstructionColumns == 2)
                        {
                            // Two-column headers must be Time or Seconds, followed by Switch.
                            if ((row[0] != "Time" && row[0] != "Seconds") || row[1] != "Switch")
                            {
                                return "Invalid column header; valid column headers are Time and Switch and Type";
                            }
                        }

                        // Three-column headers must also end with Display. Headers that pass go on
                        // to the data rows.
                        if (_numberOfInstructionColumns != 3 || ((row[0] == "Time" || row[0] == "Seconds") && row[1] == "Switch" && row[2] == "Display"))
                        {
                            continue;
                        }
                        return "Invalid column header; valid column headers are Time, Seconds, Switch and Display";
                    }
                    // A row passes if its first cell is a number or HH:mm:ss.fff and its second
                    // cell is an integer. A row without a comma throws when row[1] is read, and
                    // the exception's message is returned.
                    bool isSecondsOnly = double.TryParse(row[0], out seconds);
                    if (isSecondsOnly)
                    {
                        _isSecondsOnly = true;
                    }
                    else
                    {
                        if (!DateTime.TryParseExact(row[0], timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                        {
                            return "Invalid time column value";
                        }
                    }
                    if (!int.TryParse(row[1], out switchVal))
                    {
                        return "Invalid switch column value";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse exception becomes the returned message, so the caller shows it
                // like any other error.
                return ex.Message;
            }
            return string.Empty;
        }

        private async void AutocalibrateCancel(object sender, RoutedEventArgs e)
        {
            // Stopping the stopwatch makes later timer ticks do nothing, so SaveCalibration is not
            // called for a cancelled session. Finished re-enables Start.
            CurrentCalibrationStatus = CalibrationStatus.Finished;
            if (_stopWatch != null && _stopWatch.IsRunning)
            {
                _stopWatch.Stop();
            }
        }

        private async void AutocalibrateDone(object sender, RoutedEventArgs e)
        {
            // Ends the session in the same way as Cancel, without saving a calibration.
            CurrentCalibrationStatus = CalibrationStatus.Finished;
            if (_stopWatch != null && _stopWatch.IsRunning)
            {
                _stopWatch.Stop();
            }
        }

        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited. The countdown and playback run on the UI thread through their own
            // awaits and the timer.
            _StartCountdown();
        }

        private DispatcherTimer _timer;
        /// <summary>
        /// Null until the first playback. Cancel and Done check for null before stopping it.
        /// </summary>
        private Stopwatch _stopWatch;
        private DateTime _start;

        /// <summary>
        /// Starts playback on the service, loads prompt texts, builds the grid, then counts down
        /// before playback begins. An empty grid, from a zero last time or a failed read, sets
        /// status None and reports a format error.
        /// </summary>
        private async void _StartCountdown()
        {
            NeuroNodeService.Play();
            _startKeyword = ResourceProvider.Get("Starting");
            _activateKeyword = ResourceProvider.Get("Activate");
            _releaseKeyword = ResourceProvider.Get("Release");
            _holdKeyword = ResourceProvider.Get("Hold");
            _instructions = await ReadInstructionFile(InstructionFileName.Value);

            if (_instructions.Count == 0)
            {
                CurrentCalibrationStatus = CalibrationStatus.None;
                _ = await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", "Incorrect file format", MessageDialogStyle.Affirmative, null);
                return;
            }
            DateTime start = DateTime.UtcNow;
            // Using 4900 ms rather than 5000 ms means the first update shows 3, not 4. With delays
            // of 1000 ms four times and then the 900 ms remainder, about 3.9, 2.9 and 1.9 s
            // remain, showing "3", "2" and "1". Then 0.9 s shows the Starting text, which stays
            // until the loop ends.
            var endTime = start + TimeSpan.FromMilliseconds(4900);
            TimeSpan interval = TimeSpan.FromMilliseconds(1000);
            CurrentCalibrationStatus = CalibrationStatus.Countdown;
            var duration = endTime - start;
            while (duration > TimeSpan.Zero)
            {
                if (duration < interval)
                {
                    interval = duration;
                }
                await Task.Delay(interval);
                duration = endTime - DateTime.UtcNow;
                if (duration.TotalSeconds >= 1)
                {
                    // The "%s" format shows only the seconds component, so 3.9 s displays as "3".
                    CountdownString = duration.ToString("%s");
                }
                else
                {
                    CountdownString = _startKeyword;
                }
            }
            CountdownString = string.Empty;
            _PlayInstructionFile();
        }

        private async void _PlayInstructionFile()
        {
            // Turns on telemetry recording before timing starts, so recording spans the whole
            // instruction run that SaveCalibration later uses.
            Connection.RecordTelemetry = true;
            CurrentCalibrationStatus = CalibrationStatus.Countdown;

            _thisInstruction = 0;
            _totalInstructions = _instructions.Count;
            _start = DateTime.Now;

            // Any earlier timer is stopped before it is replaced, so two timers never step the
            // same shared state.
            _timer?.Stop();
            _timer = new DispatcherTimer();
            _timer.Tick += dispatcherTimer_Tick;
            // Ticks every 100 ms, twice the grid step. Each tick catches up on all entries that
            // are due.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            TimerStart = DateTime.Now;
            _stopWatch = new Stopwatch();
            
            CurrentCalibrationStatus = CalibrationStatus.Processing;
            // Only minutes and seconds of the last instruction are shown.
            TotalTime = $"{_lastInstruction.Minutes:00}:{_lastInstruction.Seconds:00}";

            _stopWatch.Start();
            _timer.Start();
        }

        /// <summary>
        /// While the stopwatch runs, it shows elapsed mm:ss and processes in order every grid entry
        /// earlier than the elapsed time, so the last one processed sets the prompt. For example,
        /// at 7.02 s the entry for 7.00 s (index 140 in the example above) is the last one
        /// processed and shows "3". After all entries are processed, the session ends once the
        /// elapsed time passes the last instruction.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            if (_stopWatch.IsRunning)
            {
                var timerTime = _stopWatch.Elapsed;
                ElapsedTime = $"{timerTime.Minutes:00}:{timerTime.Seconds:00}";

                if (_thisInstruction < _totalInstructions)
                {
                    while (_thisInstruction < _totalInstructions && _instructions[_thisInstruction].Span < timerTime)
                    {
                        CurrentCalibrationStatus = CalibrationStatus.Processing;

                        // File-driven entries show the Activate text for switch 1 and nothing for
                        // switch 0. Other switch values leave the prompt as it was. Every other
                        // entry shows its Display text, so blank grid entries clear the prompt.
                        if (_instructions[_thisInstruction].Display == "0")
                        {
                            switch (_instructions[_thisInstruction].Switch)
                            {
                                case 0:
                                    NextActivateString = string.Empty;
                                    break;
                                case 1:
                                    NextActivateString = _activateKeyword;
                                    break;
                            }
                        }
                        else
                        {
                            NextActivateString = _instructions[_thisInstruction].Display;
                        }

                        _thisInstruction++;
                    }
                }
                else
                {
                    if (timerTime > _lastInstruction)
                    {
                        // Stopping the stopwatch first makes this end branch run only once, even
                        // though the timer keeps ticking.
                        _stopWatch.Stop();
                        CurrentCalibrationStatus = CalibrationStatus.Finished;
                        Pause(Command.STOP_FEED);

                        // Hands the whole grid and the start time to the connection, which returns
                        // the measured switch statistics.
                        AutoCalibrationResult result = Connection.SaveCalibration(_instructions, TimerStart, false);
                        string retVal = ValidateCalibrationResults(result);
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            // ValidateCalibrationResults has already raised CalibrationFailed.
                            // Here the status is set again and the message is shown without
                            // waiting.
                            CurrentCalibrationStatus = CalibrationStatus.FinishedWithErrors;
                            _ = DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Error", retVal, MessageDialogStyle.Affirmative, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the measured figures, derives signal thresholds and checks them. It returns an
        /// empty string and stores the result on success, or the first failing check's message. The
        /// result object is changed in place, and the text boxes are filled even when a check
        /// fails.
        /// </summary>
        public string ValidateCalibrationResults(AutoCalibrationResult result)
        {
            string retVal = string.Empty;
            SwitchRequests.Text = result.SwitchRequests.ToString();
            // Spatial figures are shown with three decimals and EMG figures with two.
            if (AccelSwitchingIsEnabled)
            {
                AverageOutsideSwitch.Text = string.Format("{0:0.000}", result.AverageOutsideSwitch);
                MaximumOutsideSwitch.Text = string.Format("{0:0.000}", result.MaximumOutsideSwitch);
                AverageInsideSwitches.Text = string.Concat(result.AverageInsideSwitches.Select(i => string.Format("{0:0.000},", i))).TrimEnd(',');
                MaximumInsideSwitches.Text = string.Concat(result.MaximumInsideSwitches.Select(i => string.Format("{0:0.000},", i))).TrimEnd(',');
                AverageOfAllInsideSwitches.Text = string.Format("{0:0.000}", result.AverageOfAllInsideSwitches);
                LowestOfAllMaximumInsideSwitches.Text = string.Format("{0:0.000}", result.LowestOfAllMaximumInsideSwitches);
            }
            else
            {
                AverageOutsideSwitch.Text = string.Format("{0:0.00}", result.AverageOutsideSwitch);
                MaximumOutsideSwitch.Text = string.Format("{0:0.00}", result.MaximumOutsideSwitch);
                AverageInsideSwitches.Text = string.Concat(result.AverageInsideSwitches.Select(i => string.Format("{0:0.00},", i))).TrimEnd(',');
                MaximumInsideSwitches.Text = string.Concat(result.MaximumInsideSwitches.Select(i => string.Format("{0:0.00},", i))).TrimEnd(',');
                AverageOfAllInsideSwitches.Text = string.Format("{0:0.00}", result.AverageOfAllInsideSwitches);
                LowestOfAllMaximumInsideSwitches.Text = string.Format("{0:0.00}", result.LowestOfAllMaximumInsideSwitches);
            }
            // Each threshold is a midpoint. For example, MaximumOutsideSwitch 20,
            // AverageOfAllInsideSwitches 60 and LowestOfAllMaximumInsideSwitches 100 give signal
            // off (20 + 60) / 2 = 40 and signal on (100 + 60) / 2 = 80.
            result.CalculatedSignalOff = (result.MaximumOutsideSwitch + result.AverageOfAllInsideSwitches) / 2;
            result.CalculatedSignalOn = (result.LowestOfAllMaximumInsideSwitches + result.AverageOfAllInsideSwitches) / 2;
            // Spatial mode is always static. EMG mode uses dynamic scaling only when the average
            // outside switch is above 10.
            if (AccelSwitchingIsEnabled)
            {
                result.SwitchingMode = SwitchingMode.SPATIAL;
                result.DynamicScaling = false;
                SelectedMode.Text = $"{ResourceProvider.Get("Spatial")} {ResourceProvider.Get("Static")}";
                SignalOff.Text = string.Format("{0:0.000}", result.CalculatedSignalOff);
                SignalOn.Text = string.Format("{0:0.000}", result.CalculatedSignalOn);
            }
            else
            {
                result.SwitchingMode = SwitchingMode.EMG;
                if (result.AverageOutsideSwitch > 10)
                {
                    result.DynamicScaling = true;
                    SelectedMode.Text = $"{ResourceProvider.Get("EMG")} {ResourceProvider.Get("Dynamic")}";
                }
                else
                {
                    result.DynamicScaling = false;
                    SelectedMode.Text = $"{ResourceProvider.Get("EMG")} {ResourceProvider.Get("Static")}";
                }
            }
            if (result.DynamicScaling)
            {
                if (result.SwitchingMode == SwitchingMode.EMG)
                {
                    // Under EMG dynamic scaling, signal on becomes its margin over signal off: 80
                    // − 40 = 40 in the example above. Signal off is then shown as 100%.
                    result.CalculatedSignalOn = result.CalculatedSignalOn - result.CalculatedSignalOff;
                    SignalOn.Text = string.Format("{0:0.00}", result.CalculatedSignalOn);
                    SignalOff.Text = "100%";
                }
                else
                {
                    SignalOff.Text = string.Format("{0:0.000}", result.CalculatedSignalOff);
                    SignalOn.Text = string.Format("{0:0.000}", result.CalculatedSignalOn);
                }
                LblDynamicScalingWindow.Visibility = Visibility.Visible;
                DynamicScalingWindow.Visibility = Visibility.Visible;
                DynamicScalingWindow.Text = "20 seconds";
            }
            else
            {

                if (AccelSwitchingIsEnabled)
                {
                    SignalOff.Text = string.Format("{0:0.000}", result.CalculatedSignalOff);
                    SignalOn.Text = string.Format("{0:0.000}", result.CalculatedSignalOn);
                }
                else
                {
                    SignalOff.Text = string.Format("{0:0.00}", result.CalculatedSignalOff);
                    SignalOn.Text = string.Format("{0:0.00}", result.CalculatedSignalOn);
                }
                LblDynamicScalingWindow.Visibility = Visibility.Collapsed;
                DynamicScalingWindow.Visibility = Visibility.Collapsed;
            }
            // Every inside maximum must be at least the outside maximum. One exceedance fails the
            // calibration.
            foreach (double insideSwitch in result.MaximumInsideSwitches)
            {
                if (result.MaximumOutsideSwitch > insideSwitch)
                {
                    CurrentCalibrationStatus = CalibrationStatus.FinishedWithErrors;
                    CalibrationFailed?.Invoke(this, new System.EventArgs());
                    return "Maximum outside switch cannot exceed any of the maximum inside switches";
                }
            }

            // The same rule applies to averages: no inside average may be below the outside
            // average.
            foreach (double insideSwitch in result.AverageInsideSwitches)
            {
                if (result.AverageOutsideSwitch > insideSwitch)
                {
                    CurrentCalibrationStatus = CalibrationStatus.FinishedWithErrors;
                    CalibrationFailed?.Invoke(this, new System.EventArgs());
                    return "Average outside switch cannot exceed any of the average inside switches";
                }
            }
            // This checks the value after the dynamic subtraction. For example, signal on 35 with
            // signal off 40 gives −5 and fails.
            if (result.CalculatedSignalOn <= 0)
            {
                CurrentCalibrationStatus = CalibrationStatus.FinishedWithErrors;
                CalibrationFailed?.Invoke(this, new System.EventArgs());
                return "Calculated Signal On value cannot be less than or equal to 0";
            }
            // Only an accepted result is stored, so BuildSettings never sees a rejected one.
            LatestAutoCalibrationResult = result;
            CalibrationSuccess?.Invoke(this, new System.EventArgs());
            return retVal;
        }

        public void Pause(params Command[] commands)
        {
            // Sends the given commands as one call. The timer uses it with STOP_FEED when the
            // session ends.
            Connection.Send(commands);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string NextActivateString
        {
            get => _nextActivate;
            set
            {
                _nextActivate = value;
                OnPropertyChanged("NextActivateString");
            }
        }

        public string CountdownString
        {
            get => _remainingTimeString;
            set
            {
                _remainingTimeString = value;
                OnPropertyChanged("CountdownString");
            }
        }

        /// <summary>
        /// Builds a profile from the last accepted calibration and sends all its settings to the
        /// device. Any state other than Clean works on the working copy, which is updated only when
        /// the DAO reports a change. The result is Dirty if the profile is the working copy or its
        /// settings changed, and Clean otherwise.
        /// </summary>
        public ProfileState UpdateSettings(ProfileState currentProfileState)
        {
            bool isWorkingCopy = false;
            if (currentProfileState != ProfileState.Clean)
            {
                isWorkingCopy = true;
            }

            _profile = BuildSettings(isWorkingCopy);
            bool settingsHaveChanged = NeuroNodeProfileDao.SettingsHaveChanged(_profile, isWorkingCopy);
            if (settingsHaveChanged)
            {
                NeuroNodeProfileDao.UpdateWorkingCopy(_profile);
            }

            // Settings are sent even when nothing changed.
            NeuroNodeService.SendAllSettings(_profile);

            if (_profile.Id == Constants.WorkingCopyId || settingsHaveChanged)
            {
                return ProfileState.Dirty;
            }
            return ProfileState.Clean;
        }

        /// <summary>
        /// Starts from the working copy or the saved settings for the connection's firmware series,
        /// then overwrites only the calibration-derived fields. Spatial values are scaled by 1000,
        /// while EMG values are rounded to Int16. Upper limits and Y-axis maxima are the threshold
        /// times multipliers from application settings.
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
            // LatestAutoCalibrationResult must be set, so UpdateSettings needs a successful
            // calibration first.
            profile.DynamicScaling = LatestAutoCalibrationResult.DynamicScaling;
            if (LatestAutoCalibrationResult.SwitchingMode == SwitchingMode.SPATIAL)
            {
                profile.AccelSwitching = true;
                if (LatestAutoCalibrationResult.DynamicScaling)
                {
                    profile.DynamicAccelThreshold = LatestAutoCalibrationResult.CalculatedSignalOn * 1000;
                    profile.DynamicSignalOff = LatestAutoCalibrationResult.CalculatedSignalOff * 1000;
                    // UpperLimit and SecondHIDKey use CalculatedYAxisMax; other modes use
                    // CalculatedYAxisMaxNoUpperLimit.
                    profile.SpatialYAxisMax = AdvancedSwitch == AdvancedSwitchingMode.UpperLimit 
                        || AdvancedSwitch == AdvancedSwitchingMode.SecondHIDKey
                        ? profile.DynamicAccelThreshold * Settings.Default.CalculatedYAxisMax : profile.DynamicAccelThreshold * Settings.Default.CalculatedYAxisMaxNoUpperLimit;
                    profile.DynamicAccelUpperLimit = profile.DynamicAccelThreshold * Settings.Default.CalculatedUpperLimit;
                }
                else
                {
                    profile.StaticAccelThreshold = LatestAutoCalibrationResult.CalculatedSignalOn * 1000;
                    profile.StaticAccelSignalOff = LatestAutoCalibrationResult.CalculatedSignalOff * 1000;
                    profile.SpatialYAxisMax = AdvancedSwitch == AdvancedSwitchingMode.UpperLimit 
                        || AdvancedSwitch == AdvancedSwitchingMode.SecondHIDKey
                        ? profile.StaticAccelThreshold * Settings.Default.CalculatedYAxisMax : profile.StaticAccelThreshold * Settings.Default.CalculatedYAxisMaxNoUpperLimit;
                    profile.StaticAccelUpperLimit = profile.StaticAccelThreshold * Settings.Default.CalculatedUpperLimit;
                }
            }
            else
            {
                profile.AccelSwitching = false;
                if (LatestAutoCalibrationResult.DynamicScaling)
                {
                    // Convert.ToInt16 rounds to the nearest integer, with halves going to the even
                    // neighbour: 80.5 gives 80 and 81.5 gives 82. Values outside the Int16 range
                    // throw OverflowException.
                    profile.DynamicThreshold = (double)Convert.ToInt16(LatestAutoCalibrationResult.CalculatedSignalOn);
                    // These fixed values match the "100%" and "20 seconds" texts shown by
                    // ValidateCalibrationResults for EMG dynamic scaling.
                    profile.DynamicSignalOff = 100;
                    profile.YAxisMax = AdvancedSwitch == AdvancedSwitchingMode.UpperLimit 
                        || AdvancedSwitch == AdvancedSwitchingMode.SecondHIDKey
                        ? profile.DynamicThreshold * Settings.Default.CalculatedYAxisMax : profile.DynamicThreshold * Settings.Default.CalculatedYAxisMaxNoUpperLimit;
                    profile.DynamicScalingWindow = Convert.ToUInt16(20000d);
                    profile.DynamicUpperLimit = profile.DynamicThreshold * Settings.Default.CalculatedUpperLimit;
                }
                else
                {
                    profile.StaticThreshold = (double)Convert.ToInt16(LatestAutoCalibrationResult.CalculatedSignalOn);
                    profile.StaticSignalOff = (double)Convert.ToInt16(LatestAutoCalibrationResult.CalculatedSignalOff);
                    profile.YAxisMax = AdvancedSwitch == AdvancedSwitchingMode.UpperLimit 
                        || AdvancedSwitch == AdvancedSwitchingMode.SecondHIDKey
                        ? profile.StaticThreshold * Settings.Default.CalculatedYAxisMax : profile.StaticThreshold * Settings.Default.CalculatedYAxisMaxNoUpperLimit;
                    profile.StaticUpperLimit = profile.StaticThreshold * Settings.Default.CalculatedUpperLimit;
                }
            }

            return profile;
        }

        private double ToMicrovolts(double adUnits)
        {
            // Converts device units using the MaxMicrovolts last stored by UpdateMaxMicrovolts.
            return SignalFeedUtils.ToMicrovolts(adUnits, _neuroNodeInfo);
        }

        private double ToGs(double milliGs)
        {
            return SignalFeedUtils.ToGs(milliGs);
        }
        public void UpdateMaxMicrovolts(double max)
        {
            // Overwrites the value ToMicrovolts uses. The UI thread calls it through
            // OnNeuroNodeInfoChanged.
            _neuroNodeInfo.MaxMicrovolts = max;
        }

        private void OnNeuroNodeInfoChanged(object sender, InfoChangedEventArgs e)
        {
            //If UpdateMaxMicrovolts is called from a different thread than the main 
            //application thread it will encounter thread affinity problems, so a
            //Dispatcher is necessary here to move the execution to the main application 
            //thread.
            Dispatcher.InvokeAsync(() =>
            {
                // Looks up the maximum for the serial number carried by the event, so a different
                // device's info replaces the stored value.
                UpdateMaxMicrovolts(NeuroNodeInfoService.RetrieveMaxMicrovolts(e.SerialNumber));
            });
        }
    }
}
