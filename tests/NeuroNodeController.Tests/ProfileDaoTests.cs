using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using NeuroNodeController.Bluetooth.ServiceCollectionExtensions;
using NeuroNodeController.Data;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using Xunit;

namespace NeuroNodeController.Tests
{
    /// <summary>
    /// Profiles and settings, through the DAOs as the program joins them.
    /// </summary>
    [Collection("Settings")]
    public class ProfileDaoTests
    {
        private readonly INeuroNodeProfileDao _dao;

        public ProfileDaoTests()
        {
            Settings.Default.Reset();
            _dao = new ServiceCollection().AddNeuroNodeController().BuildServiceProvider()
                .GetRequiredService<INeuroNodeProfileDao>();
        }

        private NeuroNodeProfile SaveWorkingCopyAs(string name, double staticThreshold)
        {
            var workingCopy = _dao.RetrieveWorkingCopy(FirmwareVersionSeries.M);
            workingCopy.StaticThreshold = staticThreshold;
            _dao.UpdateWorkingCopy(workingCopy);
            return _dao.CreateOrUpdateProfile(name);
        }

        [Fact]
        public void FirstUseHasTheDefaultProfileAndTheWorkingCopy()
        {
            var profiles = _dao.RetrieveProfileList();

            Assert.Equal(new[] { 0, 9999 }, profiles.Select(p => p.Id));
            Assert.Equal("Default", profiles[0].Name);
            Assert.Equal("Working Copy", profiles[1].Name);
            Assert.Equal("044", profiles[0].HIDKey);
            Assert.False(_dao.NonDefaultProfileExists());
        }

        [Fact]
        public void SavingTheWorkingCopyUnderANewNameCreatesAProfileAndMakesItCurrent()
        {
            var created = SaveWorkingCopyAs("Evening", 77);

            Assert.Equal(1, created.Id);
            Assert.Equal(77, created.StaticThreshold);
            Assert.Equal(1, _dao.GetCurrentProfileId());
            Assert.Equal(1, _dao.GetLastUsedProfileId());
            Assert.Equal(77, _dao.RetrieveAllSettings(FirmwareVersionSeries.M).StaticThreshold);
        }

        [Fact]
        public void SavingUnderAnExistingNameOverwritesThatProfile()
        {
            SaveWorkingCopyAs("Evening", 77);

            var updated = SaveWorkingCopyAs("Evening", 88);

            Assert.Equal(1, updated.Id);
            Assert.Equal(3, _dao.RetrieveProfileList().Count);
            Assert.Equal(88, _dao.RetrieveProfileList().Single(p => p.Name == "Evening").StaticThreshold);
        }

        [Fact]
        public void SelectingAProfileMakesItsSettingsCurrent()
        {
            SaveWorkingCopyAs("Morning", 60);
            SaveWorkingCopyAs("Evening", 90);

            var selected = _dao.SetCurrentProfile(new KeyValuePair<string, int>("Morning", 1));

            Assert.Equal("Morning", selected.Name);
            Assert.Equal(new[] { "Default", "Morning", "Evening", "Working Copy" }, _dao.RetrieveProfileList().Select(p => p.Name));
            Assert.Equal(60, _dao.RetrieveAllSettings(FirmwareVersionSeries.M).StaticThreshold);
            Assert.Equal(1, _dao.GetLastUsedProfileId());
        }

        [Fact]
        public void DeletingRemovesAProfileButNeverTheDefaultOrTheWorkingCopy()
        {
            SaveWorkingCopyAs("Evening", 77);

            Assert.DoesNotContain(_dao.DeleteProfile(1), p => p.Id == 1);
            Assert.Equal(new[] { 0, 9999 }, _dao.DeleteProfile(0).Select(p => p.Id));
            Assert.Equal(new[] { 0, 9999 }, _dao.DeleteProfile(42).Select(p => p.Id));
        }

        [Fact]
        public void AChangedSettingMarksTheWorkingCopyChanged()
        {
            var workingCopy = _dao.RetrieveWorkingCopy(FirmwareVersionSeries.M);
            Assert.False(_dao.SettingsHaveChanged(workingCopy, true));

            workingCopy.IgnoreRepeat = 1500;
            Assert.True(_dao.SettingsHaveChanged(workingCopy, true));

            _dao.UpdateWorkingCopy(workingCopy);
            Assert.False(_dao.SettingsHaveChanged(workingCopy, true));
            Assert.Equal(9999, _dao.RetrieveAllSettings(FirmwareVersionSeries.M).Id);
        }

        [Fact]
        public void FirmwareRulesDecideLongPressAndAdvancedSwitching()
        {
            var profile = new NeuroNodeProfile { LongPress = true, AdvancedSwitch = (ushort)AdvancedSwitchingMode.UpperLimit, DeltaActivity = true };
            _dao.UpdateForFirmware(profile, FirmwareVersionSeries.H);
            Assert.Equal((ushort)AdvancedSwitchingMode.LongPress, profile.AdvancedSwitch);
            Assert.True(profile.DeltaActivity);

            profile = new NeuroNodeProfile { LongPress = true, AdvancedSwitch = (ushort)AdvancedSwitchingMode.UpperLimit, DeltaActivity = true };
            _dao.UpdateForFirmware(profile, FirmwareVersionSeries.K);
            Assert.True(profile.LongPress);
            Assert.True(profile.DeltaActivity);

            _dao.UpdateForFirmware(profile, FirmwareVersionSeries.L);
            Assert.False(profile.LongPress);
            Assert.False(profile.DeltaActivity);
            Assert.Equal(10, profile.YAxisMax);
            Assert.Equal(100, profile.SpatialYAxisMax);
        }

        [Fact]
        public void ADeviceLongPressReplySetsTheAdvancedSwitchOfTheWorkingCopy()
        {
            _dao.UpdateLongPress((ushort)AdvancedSwitchingMode.SecondHIDKey);
            var workingCopy = _dao.RetrieveWorkingCopy(FirmwareVersionSeries.M);
            Assert.Equal((ushort)AdvancedSwitchingMode.SecondHIDKey, workingCopy.AdvancedSwitch);
            Assert.False(workingCopy.LongPress);

            _dao.UpdateLongPress((ushort)AdvancedSwitchingMode.LongPress);
            Assert.True(_dao.RetrieveWorkingCopy(FirmwareVersionSeries.M).LongPress);
        }

        [Fact]
        public void ASavedProfileSurvivesASettingsReload()
        {
            SaveWorkingCopyAs("Evening", 77);
            Settings.Default.Reload();

            var reloaded = new ServiceCollection().AddNeuroNodeController().BuildServiceProvider()
                .GetRequiredService<INeuroNodeProfileDao>();
            Assert.Equal(77, reloaded.RetrieveProfileList().Single(p => p.Name == "Evening").StaticThreshold);
        }

        [Fact]
        public void AnUnknownProfileIdIsRefused()
        {
            var error = Assert.Throws<Exception>(() => _dao.SetCurrentProfile(new KeyValuePair<string, int>("Gone", 42)));
            Assert.Equal("Profile not found", error.Message);
            Assert.Throws<Exception>(() => _dao.RetrieveAllSettings(FirmwareVersionSeries.M));
        }
    }
}
