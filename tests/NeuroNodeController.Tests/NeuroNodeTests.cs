using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Models;
using Xunit;

namespace NeuroNodeController.Tests
{
    /// <summary>
    /// What the Bluetooth library does for the program, from the library call to the simulated NeuroNode and back.
    /// </summary>
    [Collection("Settings")]
    public class NeuroNodeTests : IDisposable
    {
        /// <summary>
        /// The 12-bit count 0..4095 spans 800 µV, so 4095 gives 800 µV and 2048 about 400.1 µV.
        /// </summary>
        private const double MicrovoltsPerCount = 800.0 / 4095;

        private readonly ConnectedNeuroNode _node = new ConnectedNeuroNode();
        /// <summary>
        /// Every test instance gets its own folder, which Dispose deletes with all its files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "NeuroNodeTests-" + Guid.NewGuid().ToString("N"));

        public NeuroNodeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The file name is cleared so it does not carry into the next test.
            SaveFileDialog.NextFileName = null;
            _node.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The default profile has threshold 50 and signal off 30, so read-back values that match
        /// these prove they were sent.
        /// </summary>
        private static NeuroNodeProfile ChangedProfile(NeuroNodeProfile profile)
        {
            profile.StaticThreshold = 60;
            profile.StaticSignalOff = 40;
            profile.StaticUpperLimit = 200;
            profile.DynamicThreshold = 80;
            profile.DynamicSignalOff = 55.5;
            profile.DynamicScalingWindow = 15000;
            profile.IgnoreRepeat = 700;
            profile.KeypressDelay = 300;
            profile.HIDKey = "030";
            profile.SecondHIDKey = "031";
            profile.AdvancedSwitch = (ushort)AdvancedSwitchingMode.SecondHIDKey;
            profile.AutoBaseline = true;
            profile.ShakeToWake = 500;
            profile.Sensitivity = 1;
            profile.XScaling = 2;
            profile.YScaling = 3;
            profile.ZScaling = 4;
            return profile;
        }

        [Fact]
        public void SearchingAsksToPairAndConnectsOnlyOncePaired()
        {
            var first = ConnectedNeuroNode.FirstConnection;

            // The first connection is shared by the process, so this holds whichever test runs
            // first.
            Assert.StartsWith("NeuroNode", first.PairingRequestName);
            Assert.False(first.ConnectedAfterRejection);
            Assert.Equal(first.PairingRequestName, first.ConnectedName);
        }

        [Fact]
        public void ReadingTheSettingsFillsTheNeuroNodeInfoAndTheWorkingCopy()
        {
            var info = _node.Connection.NeuroNodeInfo;

            Assert.Equal("M01", info.FirmwareVersion);
            Assert.Equal(FirmwareVersionSeries.M, _node.Connection.RetrieveFirmwareVersionSeries());
            Assert.Equal("NN2104037K", info.SerialNumber);
            Assert.Equal(3.85, info.BatteryStatus);
            Assert.Equal("032", _node.WorkingCopy.Mode);
            Assert.Equal(50, _node.WorkingCopy.StaticThreshold);
        }

        [Fact]
        public void PlayStreamsTheSignalInMicrovoltsUntilTheFeedIsStopped()
        {
            var feed = _node.Play(10);

            // Compared to 6 decimal places.
            Assert.All(feed, f => Assert.Equal(ConnectedNeuroNode.FeedValue(f.Key, 0) * MicrovoltsPerCount, f.Value.Amplitude, 6));
            Assert.All(feed, f => Assert.Equal(50, f.Value.Threshold));
            Assert.All(feed, f => Assert.Equal(30, f.Value.SignalOff));
            Assert.Contains(feed, f => f.Value.Amplitude > 0);

            _node.Connection.Send(Command.STOP_FEED);
            // The 200 ms let packets already on their way arrive. After that, the count must not
            // grow.
            Thread.Sleep(200);
            var stoppedAt = _node.Feed.Count;
            Thread.Sleep(300);
            Assert.Equal(stoppedAt, _node.Feed.Count);
        }

        [Fact]
        public void AllSettingsOfAProfileSentToTheNeuroNodeReadBackEqual()
        {
            var sent = ChangedProfile(_node.WorkingCopy);

            _node.Service.SendAllSettings(sent);
            _node.ReadAll(_node.Service.ReadSettings);
            _node.ReadAll(_node.Service.ReadAdvancedSettings);

            var read = _node.WorkingCopy;
            // False means every setting read back equals what was sent.
            Assert.False(_node.ProfileDao.SettingsHaveChanged(sent, true));
            Assert.Equal(200, read.StaticUpperLimit);
            Assert.Equal("031", read.SecondHIDKey);
            Assert.Equal((ushort)AdvancedSwitchingMode.SecondHIDKey, read.AdvancedSwitch);
            Assert.Equal(55.5, read.DynamicSignalOff);
            Assert.Equal(500, read.ShakeToWake);
        }

        [Fact]
        public void ThresholdSettingsSentToTheNeuroNodeReadBackEqual()
        {
            var profile = _node.WorkingCopy;
            profile.StaticThreshold = 70;
            profile.StaticSignalOff = 35;
            profile.DynamicThreshold = 90;
            var staticSettingsChanged = false;
            _node.Connection.StaticSettingsChanged += (s, e) => staticSettingsChanged = true;

            _node.Service.SendThresholdSettings(profile);
            _node.ReadAll(() => _node.Connection.Send(Command.READ_STATIC_SETTINGS, Command.READ_DYNAMIC_SETTINGS));

            Assert.True(staticSettingsChanged);
            Assert.Equal(70, _node.WorkingCopy.StaticThreshold);
            Assert.Equal(35, _node.WorkingCopy.StaticSignalOff);
            Assert.Equal(90, _node.WorkingCopy.DynamicThreshold);
        }

        [Fact]
        public void SettingsSavedToTheNeuroNodeOutlastItsPowerOff()
        {
            var profile = _node.WorkingCopy;
            profile.StaticThreshold = 70;
            _node.Service.SendThresholdSettings(profile);
            _node.Service.SaveSettings();
            // The value 90 is sent but never saved, so after the power off the saved 70 must come
            // back.
            profile.StaticThreshold = 90;
            _node.Service.SendThresholdSettings(profile);

            _node.Connection.Send(Command.POWER_OFF);
            ConnectedNeuroNode.WaitUntil(() => _node.IsConnected == false, "the power off");
            _node.Connection.Connect();
            ConnectedNeuroNode.WaitUntil(() => _node.IsConnected == true, "the reconnection");
            _node.ReadAll(() => _node.Connection.Send(Command.READ_STATIC_SETTINGS));

            Assert.Equal(70, _node.WorkingCopy.StaticThreshold);
        }

        [Fact]
        public void ResettingTheRestingLevelTurnsAutoBaselineBackOn()
        {
            bool? autoBaseline = null;
            _node.Connection.AutoBaselineChanged += (s, e) => autoBaseline = e.IsEnabled;
            // The constructor sent the default profile, which has auto-baseline off.
            Assert.False(_node.WorkingCopy.AutoBaseline);

            _node.Service.ResetRestingLevel();
            _node.ReadAll(() => _node.Connection.Send(Command.READ_AUTO_BASELINE));

            Assert.True(autoBaseline);
            Assert.True(_node.WorkingCopy.AutoBaseline);
        }

        [Fact]
        public void ACommandTypedOnTheCommandsScreenIsAnswered()
        {
            var before = _node.Replies.Count;

            // The reply is the firmware version, the same "M01" the settings read gives, ending in
            // a carriage return.
            _node.Connection.Send(new WriteCommand("Diagnostics Command", StringUtils.ToBytes("piv".ToUpper() + "\r")));
            ConnectedNeuroNode.WaitUntil(() => _node.Replies.Count > before, "the reply");

            Assert.Equal("M01\r", Encoding.ASCII.GetString(_node.Replies.Last()));
        }

        [Fact]
        public void AutoCalibrationFindsTheSwitchAndSavesItsCsv()
        {
            var instructions = new List<CalibrationInstruction>();
            // 91 instructions, one every 50 ms from 0 to 4500. The switch is on from 2300 to 2850,
            // 12 instructions over 600 ms.
            for (var millis = 0; millis <= 4500; millis += 50)
            {
                var on = millis >= 2300 && millis < 2900;
                instructions.Add(new CalibrationInstruction { Span = TimeSpan.FromMilliseconds(millis), Switch = on ? 1 : 0, Display = on ? "1" : "0" });
            }
            _node.Connection.RecordTelemetry = true;
            // startTime is taken before Play. Sleeping 4800 ms covers the last instruction at 4500
            // with room to spare.
            var startTime = DateTime.Now;
            _node.Play(1);
            Thread.Sleep(4800);
            _node.Connection.Send(Command.STOP_FEED);

            var file = Path.Combine(_folder, "calibration.csv");
            SaveFileDialog.NextFileName = file;
            AutoCalibrationResult result = null;
            // With a decimal comma, numbers written into the CSV unchanged would add fields and
            // break the 12-column count below.
            ConnectedNeuroNode.InCommaCulture(() => result = _node.Connection.SaveCalibration(instructions, startTime, true));

            // The one on-window gives one switch request, and its signal stands well above the
            // rest.
            Assert.Equal(1, result.SwitchRequests);
            Assert.True(result.AverageInsideSwitches[0] > 2 * result.AverageOutsideSwitch);
            Assert.Equal(result.AverageInsideSwitches[0], result.AverageOfAllInsideSwitches);
            var lines = File.ReadAllLines(file);
            Assert.Equal("Date,Time,Hex,Amplitude,SignalOn,AccelXCoord,AccelYCoord,AccelZCoord,SignalOff,AccelActivity,SwitchInstruction,SpatialDelta", lines[0]);
            // Every row but the header and the last five has 12 fields. The first of those five
            // holds the quoted switch display.
            Assert.All(lines.Skip(1).Take(lines.Length - 6), l => Assert.Equal(12, l.Split(',').Length));
            // Column 10 is SwitchInstruction.
            Assert.Contains(lines.Skip(1), l => l.Split(',')[10] == "1");
            Assert.Contains("\"1\"", lines[lines.Length - 5]);
        }

        [Fact]
        public void TheLastMinuteOfSignalIsSavedToCsvOrItsFailureReported()
        {
            _node.Connection.RecordTelemetry = true;
            _node.Play(20);
            string failure = null;
            _node.Connection.SaveSignalFeedFailed += (s, e) => failure = e.Message;

            var file = Path.Combine(_folder, "signal.csv");
            SaveFileDialog.NextFileName = file;
            _node.Connection.SaveSignalFeed(false);

            var lines = File.ReadAllLines(file);
            Assert.Equal("Date,Time,Hex,Amplitude,SignalOn,AccelXCoord,AccelYCoord,AccelZCoord,SignalOff,AccelActivity,AccelAverage,SpatialDelta", lines[0]);
            Assert.True(lines.Length > 20);
            // Column 2 is the quoted hex of the packet, which starts with the feed header.
            Assert.StartsWith("\"8080", lines[1].Split(',')[2]);
            Assert.Null(failure);

            // This folder is never created, so the save fails and must raise SaveSignalFeedFailed
            // rather than throw.
            SaveFileDialog.NextFileName = Path.Combine(_folder, "missing", "signal.csv");
            _node.Connection.SaveSignalFeed(false);
            Assert.NotNull(failure);
        }

        [Fact]
        public void ResetBluetoothEndsTheConnection()
        {
            _node.Connection.Send(Command.RESET_BLUETOOTH);

            ConnectedNeuroNode.WaitUntil(() => _node.IsConnected == false, "the disconnection");
            // The property is checked too, not only the event.
            Assert.False(_node.Connection.IsConnected);
        }
    }
}
