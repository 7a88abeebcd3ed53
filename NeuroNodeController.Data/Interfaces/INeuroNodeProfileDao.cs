/*
 * Declares the profile store's operations: listing, creating, selecting and deleting profiles,
 * plus single-setting updates for switching, thresholds, scaling, timing, keys and mode. The
 * whole-profile reads take a FirmwareVersionSeries, so a caller needs the series before it can
 * load settings. Working-copy methods sit apart from the all-settings methods.
 */
using NeuroNodeController.Data.Models;
using System.Collections.Generic;

namespace NeuroNodeController.Data.Interfaces
{
    public interface INeuroNodeProfileDao
    {
        List<NeuroNodeProfile> DeleteProfile(int profileId);

        /// <summary>
        /// Selects the current profile from a string–int pair and returns the resulting profile.
        /// </summary>
        NeuroNodeProfile SetCurrentProfile(KeyValuePair<string, int> profile);

        bool NonDefaultProfileExists();

        int GetCurrentProfileId();

        int GetLastUsedProfileId();

        string GetCurrentProfileName();

        List<NeuroNodeProfile> RetrieveProfileList();

        /// <summary>
        /// copyFrom is an int, the same type as the profile ids used by DeleteProfile and
        /// GetCurrentProfileId.
        /// </summary>
        NeuroNodeProfile CreateProfile(string name, int copyFrom);

        NeuroNodeProfile RetrieveAllSettings(FirmwareVersionSeries firmwareVersionSeries);

        /// <summary>
        /// Together with UpdateWorkingCopy, this forms a pair separate from RetrieveAllSettings and
        /// UpdateAllSettings.
        /// </summary>
        NeuroNodeProfile RetrieveWorkingCopy(FirmwareVersionSeries firmwareVersionSeries);

        NeuroNodeProfile UpdateForFirmware(NeuroNodeProfile profile, FirmwareVersionSeries firmwareVersionSeries);

        /// <summary>
        /// Sample rate and sensitivity are bytes, so values are limited to 0–255.
        /// </summary>
        void UpdateSwitchSettings(bool switching, byte sampleRate, byte sensitivity);

        void UpdateScaling(byte x, byte y, byte z);

        bool AccelSwitchingIsSupported();

        bool AccelSwitchingIsEnabled();

        bool DynamicScalingIsEnabled();

        AdvancedSwitchingMode AdvancedSwitch();

        NeuroNodeProfile CreateOrUpdateProfile(string profilename);

        /// <summary>
        /// The flag tells the comparison whether the given profile is the working copy.
        /// </summary>
        bool SettingsHaveChanged(NeuroNodeProfile profile, bool isWorkingCopy);

        void UpdateAllSettings(NeuroNodeProfile profile);

        void UpdateWorkingCopy(NeuroNodeProfile profile);

        void UpdateStaticSettings(double threshold, double signalOff);

        void UpdateStaticAccelSettings(double threshold, double signalOff);

        void UpdateDynamicThreshold(double signalOn);

        void UpdateDynamicAccelThreshold(double signalOn);

        void UpdateDynamicSignalOff(double signalOff);

        /// <summary>
        /// Timing settings here and below take ushort milliseconds, so the largest value is 65535
        /// ms.
        /// </summary>
        void UpdateShakeToWake(ushort millis);

        /// <summary>
        /// Two parameters are capitalised, so callers using named arguments must match that casing.
        /// </summary>
        void UpdateUpperLimit(double upperLimit, bool AccelSwitching, bool DynamicScaling);

        void UpdateDynamicScaling(bool dynamicScaling);

        void UpdateAutoBaseline(bool autoBaseline);

        void UpdateLongPress(ushort longPress);

        void UpdateIgnoreRepeat(ushort millis);

        void UpdateKeypressDelay(ushort millis);

        void UpdateDynamicScalingWindow(ushort millis);

        void UpdateHIDKey(string hidKey);

        void UpdateMode(string mode);

        void UpdateAdvancedHIDKey(string hidKey);

        /// <summary>
        /// Takes the mode as a raw ushort, while AdvancedSwitch returns the enum, so callers
        /// convert between the two.
        /// </summary>
        void UpdateAdvancedSwitch(ushort advancedSwitch);
    }
}
