/*
 * Keeps device settings profiles as JSON strings in the user settings collection
 * Settings.Default.ProfileCollection, and offers ways to read, select, create, copy, update and
 * delete them. Every operation first reads the full list through RetrieveProfileList. It then
 * changes objects in that freshly deserialized list and writes the whole list back through
 * SaveCollection, so an edit to a returned profile is stored only when it is passed back in. The
 * constructor makes sure of two profiles: one at Constants.DefaultId filled from the settings
 * defaults, and a working copy at Constants.WorkingCopyId, which most Update methods edit. The
 * private Id tracks the selected profile in memory, next to CurrentActiveProfileId and
 * LastUsedProfileId in settings.
 */
using Newtonsoft.Json;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using NeuroNodeController.Localization.Extensions;

namespace NeuroNodeController.Data.Daos
{
    /// <summary>
    /// Holds only the selection Id and the firmware feature flags; all profile data lives in
    /// Settings.Default. The constructor must have run before any other member, because it seeds
    /// the collection, adds the working copy and sets Id.
    /// </summary>
    [Serializable]
    public class NeuroNodeProfileDao : INeuroNodeProfileDao
    {
        private string _firmwareVersion;
        /// <summary>
        /// Set by UpdateForFirmware and returned by AccelSwitchingIsSupported; it stays false until
        /// UpdateForFirmware has run on this instance.
        /// </summary>
        private bool _accelSwitchingIsSupported;
        /// <summary>
        /// Set from the firmware series each time UpdateForFirmware runs.
        /// </summary>
        private bool _advancedSwitchingIsSupported;

        /// <summary>
        /// Id of the selected profile in memory. GetCurrentProfileName, RetrieveAllSettings,
        /// AccelSwitchingIsEnabled, UpdateAllSettings, UpdateMode and others look the profile up by
        /// this value rather than by CurrentActiveProfileId, so the two must be changed together.
        /// </summary>
        private int Id { get; set; }

        private IAppConfiguration AppConfiguration { get; set; }

        /// <summary>
        /// Makes sure the collection holds a usable list, adds the working copy when it is missing,
        /// and then selects the default profile.
        /// </summary>
        public NeuroNodeProfileDao(IAppConfiguration appconfiguration)
        {
            AppConfiguration = appconfiguration;

            // Profile Stuff
            // ======================================================================
            var profiles = RetrieveProfileList();

            // An empty list here means the stored collection held no readable entries, because
            // RetrieveProfileList itself writes a Default profile when the stored collection is
            // empty.
            if (profiles.Count == 0)
            {
                // When an upgrade is reported, the list is read again and is either seeded with
                // Default or has its existing Default refreshed from the current settings
                // defaults.
                if (UpgradeUserConfig())
                {
                    profiles = RetrieveProfileList();

                    if (profiles.Count == 0)
                    {
                        var newprofile = CreateDefaultSettingsProfile(Constants.DefaultId, "Default");
                        profiles.Add(newprofile);
                        SaveCollection(profiles);
                    }
                    else // profile list had existing profiles
                    {
                        // Only the profile at DefaultId is refreshed; other profiles keep their
                        // stored values.
                        var defaultProfileIndex = profiles.FindIndex(prf => prf.Id == Constants.DefaultId);
                        if (defaultProfileIndex >= 0)
                        {
                            profiles[defaultProfileIndex] = RefreshDefaultSettingsProfile(profiles[defaultProfileIndex]);
                            SaveCollection(profiles);
                        }
                    }
                }
                else
                {
                    // No upgrade; see if the Default Profile exists
                    // if it exists, it should have been read in
                    // if it does not exist, create it
                    profiles = RetrieveProfileList();
                    // If the second read is still empty, a new Default is written. Because saving
                    // replaces the stored collection, the unreadable entries are dropped.
                    if (profiles.Count == 0)
                    {
                        var newprofile = CreateDefaultSettingsProfile(Constants.DefaultId, "Default");
                        profiles.Add(newprofile);
                        SaveCollection(profiles);
                    }
                }
            }

            // The Update methods throw when the working copy is missing, so it is added here under
            // a localized name, with values from the settings defaults.
            var workingCopyIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);

            if (workingCopyIndex < 0)
            {
                var workingCopyProfile = CreateDefaultSettingsProfile(Constants.WorkingCopyId, ResourceProvider.Get("WorkingCopy"));
                profiles.Add(workingCopyProfile);
                SaveCollection(profiles);
            }

            // Each construction starts at the default profile. CurrentActiveProfileId is assigned
            // but not saved here; it reaches storage with the next Settings.Default.Save call, for
            // example the one inside SaveCollection.
            Id = Constants.DefaultId; // start with default profile

            Settings.Default.CurrentActiveProfileId = Id;
        }

        /// <summary>
        /// Selects the profile whose Id is the pair's Value; the pair's Key is not read. Selecting
        /// the working copy leaves LastUsedProfileId on the previous profile, so the last profile
        /// other than the working copy stays remembered.
        /// </summary>
        public NeuroNodeProfile SetCurrentProfile(KeyValuePair<string, int> profile)
        {
            Id = profile.Value;
            Settings.Default.CurrentActiveProfileId = profile.Value;
            if (profile.Value != Constants.WorkingCopyId)
            {
                Settings.Default.LastUsedProfileId = profile.Value;
            }
            // Settings are saved before the lookup below. If the Id is not found, the exception
            // comes after Id and both setting ids already hold the requested value.
            Settings.Default.Save();

            var profiles = RetrieveProfileList();

            // The returned object comes from a fresh read, so changing it does not alter storage
            // until it is passed to an Update method.
            var currentProfileIndex = profiles.FindIndex(prf => prf.Id == profile.Value);
            if (currentProfileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            return profiles[currentProfileIndex];
        }

        public int GetCurrentProfileId()
        {
            // Returns the settings value, not the private Id; SetCurrentProfile,
            // CreateOrUpdateProfile and UpdateWorkingCopy set both together.
            return Settings.Default.CurrentActiveProfileId;
        }

        public int GetLastUsedProfileId()
        {
            return Settings.Default.LastUsedProfileId;
        }

        /// <summary>
        /// Returns true when there is anything beyond an untouched Default: an active profile id
        /// above zero, more than one stored profile besides the working copy, or a single profile
        /// whose values differ from the settings defaults. Example: when only Default and the
        /// working copy are stored, Default is unchanged and the active id is not above zero, the
        /// result is false.
        /// </summary>
        public bool NonDefaultProfileExists()
        {
            if (Settings.Default.CurrentActiveProfileId > 0)
            {
                return true;
            }

            var profiles = RetrieveProfileList();
            // The removal happens only on this fresh list; nothing is saved.
            profiles.RemoveAll(prf => prf.Id == Constants.WorkingCopyId); // the working copy always exists

            if (profiles.Count > 1)
            {
                return true;
            }

            if (profiles.Count == 0)
            {
                return false;
            }

            // A single remaining profile counts as non-default when its name is not "Default" or
            // any compared value differs from the current Settings.Default values.
            if (ProfileEqualsDefaultSettingsProfile(profiles[0]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks the profile up by the in-memory Id and throws when that profile is absent, for
        /// example after DeleteProfile removed it, since DeleteProfile does not change Id.
        /// </summary>
        public string GetCurrentProfileName()
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if(x < 0)
            {
                throw new Exception("Profile not found");
            }

            return profiles[x].Name;
        }

        /// <summary>
        /// Builds a new list of profile objects from the stored JSON strings on every call. Callers
        /// own the result and must hand it to SaveCollection for changes to be stored.
        /// </summary>
        public List<NeuroNodeProfile> RetrieveProfileList()
        {
            var profilesChanged = false;
            var profiles = new List<NeuroNodeProfile>();

            var profileCollection = Settings.Default.ProfileCollection;

            if (profileCollection == null || profileCollection.Count == 0)
            {
                // When nothing is stored, the code checks whether a per-user config file exists.
                // If there is none, Settings.Default.Upgrade brings values over from a previous
                // application version's user settings, and the collection is read again.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                if (config.HasFile == false)
                {
                    Settings.Default.Upgrade();
                    Settings.Default.Save();

                    profileCollection = Settings.Default.ProfileCollection;
                    // Marks the list so that the Default profile below is refreshed from the
                    // defaults, which the upgrade may have changed.
                    profilesChanged = true;
                }

                // Still empty after the upgrade attempt: a one-item list holding a new Default is
                // stored and returned, so this path never gives back an empty list.
                if (profileCollection == null || profileCollection.Count == 0)
                {
                    profiles.Add(CreateDefaultSettingsProfile(Constants.DefaultId, "Default"));
                    SaveCollection(profiles);
                    return profiles;
                }
            }

            foreach (string profileJSON in profileCollection)
            {
                // Malformed JSON throws from JsonConvert rather than being skipped. Entries that
                // deserialize to null or have no name are skipped, and they disappear from storage
                // at the next SaveCollection, which writes only the list it is given.
                var profile = JsonConvert.DeserializeObject<NeuroNodeProfile>(profileJSON);
                if (profile == null || String.IsNullOrEmpty(profile.Name))
                {
                    continue;
                }
                profiles.Add(profile);
            }

            var defaultProfileIndex = profiles.FindIndex(prf => prf.Id == Constants.DefaultId);

            if (defaultProfileIndex >= 0)
            {
                // The Default profile is overwritten with the settings defaults only after an
                // upgrade; its Id and Name stay as they were.
                if (profilesChanged)
                {
                    profiles[defaultProfileIndex] = RefreshDefaultSettingsProfile(profiles[defaultProfileIndex]);
                    SaveCollection(profiles);
                }
            }

            return profiles;
        }

        /// <summary>
        /// Overwrites every setting field of the given profile with values from Settings.Default
        /// and returns the same instance; Id and Name are left alone. Activity and AverageActivity
        /// are always set to false.
        /// </summary>
        private NeuroNodeProfile RefreshDefaultSettingsProfile(NeuroNodeProfile profile)
        {
            profile.Version = Settings.Default.CurrentProfileVersion;
            profile.AccelSwitching = Settings.Default.AccelSwitching;
            profile.Activity = false;
            profile.AdvancedSwitch = Settings.Default.AdvancedSwitch;
            profile.AudioSignal = Settings.Default.AudioSignal;
            profile.AutoBaseline = Settings.Default.AutoBaseline;
            profile.AverageActivity = false;
            profile.DeltaActivity = Settings.Default.AccelDeltaActivity;
            profile.DynamicAccelThreshold = Settings.Default.DynamicAccelThreshold;
            profile.DynamicAccelUpperLimit = Settings.Default.DynamicAccelUpperLimit;
            profile.DynamicScaling = Settings.Default.DynamicScaling;
            profile.DynamicScalingWindow = Settings.Default.DynamicScalingWindow;
            profile.DynamicSignalOff = Settings.Default.DynamicSignalOff;
            profile.DynamicThreshold = Settings.Default.DynamicThreshold;
            profile.DynamicUpperLimit = Settings.Default.DynamicUpperLimit;
            profile.HIDKey = Settings.Default.HIDKey;
            profile.IgnoreRepeat = Settings.Default.IgnoreRepeat;
            profile.KeypressDelay = Settings.Default.KeypressDelay;
            profile.LongPress = Settings.Default.LongPress;
            profile.Mode = Settings.Default.Mode;
            profile.SampleRate = Settings.Default.AccelSampleRate;
            profile.SecondHIDKey = Settings.Default.SecondHIDKey;
            profile.Sensitivity = Settings.Default.AccelSensitivity;
            profile.ShakeToWake = Settings.Default.ShakeToWake;
            profile.ShowX = Settings.Default.AccelShowX;
            profile.ShowY = Settings.Default.AccelShowY;
            profile.ShowZ = Settings.Default.AccelShowZ;
            // A SpatialYAxisMax setting of 0 becomes 1000; any other value is copied, so 500 stays
            // 500.
            profile.SpatialYAxisMax = Settings.Default.SpatialYAxisMax == 0 ? 1000 : Settings.Default.SpatialYAxisMax;
            profile.StaticAccelSignalOff = Settings.Default.StaticAccelSignalOff;
            profile.StaticAccelThreshold = Settings.Default.StaticAccelThreshold;
            profile.StaticAccelUpperLimit = Settings.Default.StaticAccelUpperLimit;
            profile.StaticSignalOff = Settings.Default.StaticSignalOff;
            profile.StaticThreshold = Settings.Default.StaticThreshold;
            profile.StaticUpperLimit = Settings.Default.StaticUpperLimit;
            profile.SwitchTracing = Settings.Default.SwitchTracing;
            profile.VisualSignal = Settings.Default.VisualSignal;
            profile.Version = Settings.Default.CurrentProfileVersion;
            profile.XScaling = Settings.Default.AccelXScaling;
            profile.YAxisMax = Settings.Default.YAxisMax;
            profile.YScaling = Settings.Default.AccelYScaling;
            profile.ZScaling = Settings.Default.AccelZScaling;

            return profile;
        }

        /// <summary>
        /// Builds a profile with the given Id and name and fills it from the settings defaults; the
        /// caller decides whether to store it.
        /// </summary>
        private NeuroNodeProfile CreateDefaultSettingsProfile(int id, string name)
        {
            var profile = new NeuroNodeProfile() { Id = id, Name = name };
            return RefreshDefaultSettingsProfile(profile);
        }

        private bool ProfileEqualsDefaultSettingsProfile(NeuroNodeProfile profile)
        {
            // True only when the name is exactly "Default" and each listed field equals its
            // Settings.Default counterpart, with Activity, AverageActivity and SwitchTracing
            // required to be false. Id and Version are not compared, so a renamed copy of Default
            // counts as different, while a profile at another Id named Default with default values
            // counts as equal.
            if (profile.Name != "Default" ||
                profile.AccelSwitching != Settings.Default.AccelSwitching ||
                profile.Activity != false ||
                profile.AdvancedSwitch != Settings.Default.AdvancedSwitch ||
                profile.AudioSignal != Settings.Default.AudioSignal ||
                profile.AutoBaseline != Settings.Default.AutoBaseline ||
                profile.AverageActivity != false ||
                profile.DeltaActivity != Settings.Default.AccelDeltaActivity ||
                profile.DynamicAccelThreshold != Settings.Default.DynamicAccelThreshold ||
                profile.DynamicAccelUpperLimit != Settings.Default.DynamicAccelUpperLimit ||
                profile.DynamicScaling != Settings.Default.DynamicScaling ||
                profile.DynamicScalingWindow != Settings.Default.DynamicScalingWindow ||
                profile.DynamicSignalOff != Settings.Default.DynamicSignalOff ||
                profile.DynamicThreshold != Settings.Default.DynamicThreshold ||
                profile.DynamicUpperLimit != Settings.Default.DynamicUpperLimit ||
                profile.HIDKey != Settings.Default.HIDKey ||
                profile.IgnoreRepeat != Settings.Default.IgnoreRepeat ||
                profile.KeypressDelay != Settings.Default.KeypressDelay ||
                profile.LongPress != Settings.Default.LongPress ||
                profile.Mode != Settings.Default.Mode ||
                profile.SampleRate != Settings.Default.AccelSampleRate ||
                profile.SecondHIDKey != Settings.Default.SecondHIDKey ||
                profile.Sensitivity != Settings.Default.AccelSensitivity ||
                profile.ShakeToWake != Settings.Default.ShakeToWake ||
                profile.ShowX != Settings.Default.AccelShowX ||
                profile.ShowY != Settings.Default.AccelShowY ||
                profile.ShowZ != Settings.Default.AccelShowZ ||
                profile.SpatialYAxisMax != Settings.Default.SpatialYAxisMax ||
                profile.StaticAccelSignalOff != Settings.Default.StaticAccelSignalOff ||
                profile.StaticAccelThreshold != Settings.Default.StaticAccelThreshold ||
                profile.StaticAccelUpperLimit != Settings.Default.StaticAccelUpperLimit ||
                profile.StaticThreshold != Settings.Default.StaticThreshold ||
                profile.StaticSignalOff != Settings.Default.StaticSignalOff ||
                profile.SwitchTracing != false ||
                profile.StaticUpperLimit != Settings.Default.StaticUpperLimit ||
                profile.VisualSignal != Settings.Default.VisualSignal ||
                profile.XScaling != Settings.Default.AccelXScaling ||
                profile.YAxisMax != Settings.Default.YAxisMax ||
                profile.YScaling != Settings.Default.AccelYScaling ||
                profile.ZScaling != Settings.Default.AccelZScaling)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the setting values field by field and returns false at the first mismatch. Id,
        /// Name, Version and AverageActivity are not compared, so profiles that differ only in
        /// those fields are equal.
        /// </summary>
        private bool ProfilesAreEqual(NeuroNodeProfile profile, NeuroNodeProfile wkProfile)
        {
            if (profile.AccelSwitching != wkProfile.AccelSwitching)
            {
                return false;
            }

            if (profile.Activity != wkProfile.Activity)
            {
                return false;
            }

            if (profile.AdvancedSwitch != wkProfile.AdvancedSwitch)
            {
                return false;
            }

            if (profile.AudioSignal != wkProfile.AudioSignal)
            {
                return false;
            }

            if (profile.AutoBaseline != wkProfile.AutoBaseline)
            {
                return false;
            }

            if (profile.DeltaActivity != wkProfile.DeltaActivity)
            {
                return false;
            }

            if (profile.DynamicAccelThreshold != wkProfile.DynamicAccelThreshold)
            {
                return false;
            }

            if (profile.DynamicAccelUpperLimit != wkProfile.DynamicAccelUpperLimit)
            {
                return false;
            }

            if (profile.DynamicScaling != wkProfile.DynamicScaling)
            {
                return false;
            }

            if (profile.DynamicScalingWindow != wkProfile.DynamicScalingWindow)
            {
                return false;
            }

            if (profile.DynamicSignalOff != wkProfile.DynamicSignalOff)
            {
                return false;
            }

            if (profile.DynamicThreshold != wkProfile.DynamicThreshold)
            {
                return false;
            }

            if (profile.DynamicUpperLimit != wkProfile.DynamicUpperLimit)
            {
                return false;
            }

            if (profile.HIDKey != wkProfile.HIDKey)
            {
                return false;
            }

            if (profile.IgnoreRepeat != wkProfile.IgnoreRepeat)
            {
                return false;
            }

            if (profile.KeypressDelay != wkProfile.KeypressDelay)
            {
                return false;
            }

            if (profile.LongPress != wkProfile.LongPress)
            {
                return false;
            }

            if (profile.Mode != wkProfile.Mode)
            {
                return false;
            }

            if (profile.SampleRate != wkProfile.SampleRate)
            {
                return false;
            }

            if (profile.SecondHIDKey != wkProfile.SecondHIDKey)
            {
                return false;
            }

            if (profile.Sensitivity != wkProfile.Sensitivity)
            {
                return false;
            }

            if (profile.ShakeToWake != wkProfile.ShakeToWake)
            {
                return false;
            }

            if (profile.ShowX != wkProfile.ShowX)
            {
                return false;
            }

            if (profile.ShowY != wkProfile.ShowY)
            {
                return false;
            }

            if (profile.ShowZ != wkProfile.ShowZ)
            {
                return false;
            }

            if (profile.SpatialYAxisMax != wkProfile.SpatialYAxisMax)
            {
                return false;
            }

            if (profile.StaticAccelSignalOff != wkProfile.StaticAccelSignalOff)
            {
                return false;
            }

            if (profile.StaticAccelThreshold != wkProfile.StaticAccelThreshold)
            {
                return false;
            }

            if (profile.StaticAccelUpperLimit != wkProfile.StaticAccelUpperLimit)
            {
                return false;
            }

            if (profile.StaticSignalOff != wkProfile.StaticSignalOff)
            {
                return false;
            }

            if (profile.StaticThreshold != wkProfile.StaticThreshold)
            {
                return false;
            }

            if (profile.SwitchTracing != wkProfile.SwitchTracing)
            {
                return false;
            }

            if (profile.StaticUpperLimit != wkProfile.StaticUpperLimit)
            {
                return false;
            }

            if (profile.VisualSignal != wkProfile.VisualSignal)
            {
                return false;
            }

            if (profile.XScaling != wkProfile.XScaling)
            {
                return false;
            }

            if (profile.YAxisMax != wkProfile.YAxisMax)
            {
                return false;
            }

            if (profile.YScaling != wkProfile.YScaling)
            {
                return false;
            }

            if (profile.ZScaling != wkProfile.ZScaling)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges the given profile into a freshly read list by Id. A new Id is appended as the
        /// same object; for an existing Id, the settings are copied onto the stored entry through
        /// CopyFromProfile and the name is set. The caller must save the returned list.
        /// </summary>
        private List<NeuroNodeProfile> UpdateProfile(NeuroNodeProfile profile)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == profile.Id);
            if(x < 0)
            {
                profiles.Add(profile);
            }
            else
            {
                profiles[x] = CopyFromProfile(profile, profiles[x]);
                profiles[x].Name = profile.Name;
            }

            return profiles;
        }
        
        /// <summary>
        /// Saves the settings under a name. If a profile with that exact name exists (the first
        /// match), the selected profile's settings are copied onto it and it becomes the selection.
        /// Otherwise a new profile is created from the working copy. Example: saving the working
        /// copy as the existing name "Work" overwrites Work's settings, keeps Work's Id and selects
        /// it.
        /// </summary>
        public NeuroNodeProfile CreateOrUpdateProfile(string profileName)
        {
            var profiles = RetrieveProfileList();
            var oldProfileIndex = profiles.FindIndex(x => x.Id == Id);
            var newProfileIndex = profiles.FindIndex(x => x.Name == profileName);

            // CopyFromProfile keeps the target's Id and Name, so only the setting values of the
            // named profile change.
            if(newProfileIndex >= 0)
            {
                // prfoile name matches existing profile
                // update existing profile (for example, when saving the WC)
                profiles[newProfileIndex] = CopyFromProfile(profiles[oldProfileIndex], profiles[newProfileIndex]);
                SaveCollection(profiles);
                // The selection ids are assigned after SaveCollection and are not saved by this
                // method; they reach storage with the next Settings.Default.Save call.
                Settings.Default.CurrentActiveProfileId = profiles[newProfileIndex].Id;

                if (profiles[newProfileIndex].Id != Constants.WorkingCopyId) // not a working copy
                {
                    Settings.Default.LastUsedProfileId = profiles[newProfileIndex].Id;
                }

                Id = profiles[newProfileIndex].Id;
                return profiles[newProfileIndex];
            }
            else
            {
                // profile name does not exist
                // create new profile from the working copy
                var profile = CreateProfile(profileName, Constants.WorkingCopyId);
                // CreateProfile has already saved the collection, so these two ids are set only in
                // memory until the next Settings.Default.Save call.
                Settings.Default.CurrentActiveProfileId = profile.Id;
                Settings.Default.LastUsedProfileId = profile.Id;
                Id = profile.Id;
                return profile;
            }
        }

        /// <summary>
        /// The default and working-copy profiles cannot be deleted; requests for them, and for
        /// unknown ids, return the freshly read list without writing. Id and the stored selection
        /// ids are not changed here.
        /// </summary>
        public List<NeuroNodeProfile> DeleteProfile(int profileId)
        {
            var profiles = RetrieveProfileList();

            if (profileId == Constants.DefaultId || profileId == Constants.WorkingCopyId) // default or wc profile
            {
                return profiles;
            }

            var x = profiles.FindIndex(prf => prf.Id == profileId);
            if(x < 0)
            {
                return profiles;
            }

            profiles.RemoveAt(x);
            SaveCollection(profiles);

            return profiles;
        }

        /// <summary>
        /// Copies settings from fromprofile onto toprofile in place and returns toprofile. Id and
        /// Name are never copied, so the target keeps its identity. Activity, AverageActivity and
        /// DeltaActivity are reset to false instead of copied.
        /// </summary>
        public NeuroNodeProfile CopyFromProfile(NeuroNodeProfile fromprofile, NeuroNodeProfile toprofile)
        {
            toprofile.AccelSwitching = fromprofile.AccelSwitching;
            toprofile.Activity = false;
            toprofile.AdvancedSwitch = fromprofile.AdvancedSwitch;
            toprofile.AudioSignal = fromprofile.AudioSignal;
            toprofile.AutoBaseline = fromprofile.AutoBaseline;
            toprofile.AverageActivity = false;
            toprofile.DeltaActivity = false;
            toprofile.DynamicAccelThreshold = fromprofile.DynamicAccelThreshold;
            // Upper limits of zero or below fall back to the Settings.Default value. For example,
            // a DynamicAccelUpperLimit of 0 becomes the configured default, while 2.5 is copied.
            toprofile.DynamicAccelUpperLimit = fromprofile.DynamicAccelUpperLimit > 0 ? fromprofile.DynamicAccelUpperLimit : Settings.Default.DynamicAccelUpperLimit;
            toprofile.DynamicScaling = fromprofile.DynamicScaling;
            toprofile.DynamicScalingWindow = fromprofile.DynamicScalingWindow;
            toprofile.DynamicSignalOff = fromprofile.DynamicSignalOff;
            toprofile.DynamicThreshold = fromprofile.DynamicThreshold;
            toprofile.DynamicUpperLimit = fromprofile.DynamicUpperLimit > 0 ? fromprofile.DynamicUpperLimit : Settings.Default.DynamicUpperLimit;
            toprofile.HIDKey = fromprofile.HIDKey;
            toprofile.IgnoreRepeat = fromprofile.IgnoreRepeat;
            toprofile.KeypressDelay = fromprofile.KeypressDelay;
            toprofile.LongPress = fromprofile.LongPress;
            toprofile.Mode = fromprofile.Mode;
            toprofile.SampleRate = fromprofile.SampleRate;
            toprofile.SecondHIDKey = fromprofile.SecondHIDKey;
            toprofile.Sensitivity = fromprofile.Sensitivity;
            toprofile.ShakeToWake = fromprofile.ShakeToWake;
            toprofile.ShowX = fromprofile.ShowX;
            toprofile.ShowY = fromprofile.ShowY;
            toprofile.ShowZ = fromprofile.ShowZ;
            // Small axis maxima are raised: a SpatialYAxisMax of 10 or less becomes 100 (8 becomes
            // 100, 40 stays 40), and a YAxisMax of 10 or less becomes 10.
            toprofile.SpatialYAxisMax = fromprofile.SpatialYAxisMax <= 10 ? 100 : fromprofile.SpatialYAxisMax;
            toprofile.StaticAccelSignalOff = fromprofile.StaticAccelSignalOff;
            toprofile.StaticAccelThreshold = fromprofile.StaticAccelThreshold;
            toprofile.StaticAccelUpperLimit = fromprofile.StaticAccelUpperLimit > 0 ? fromprofile.StaticAccelUpperLimit : Settings.Default.StaticAccelUpperLimit;
            toprofile.StaticSignalOff = fromprofile.StaticSignalOff;
            toprofile.StaticThreshold = fromprofile.StaticThreshold;
            toprofile.SwitchTracing = fromprofile.SwitchTracing;
            toprofile.StaticUpperLimit = fromprofile.StaticUpperLimit > 0 ? fromprofile.StaticUpperLimit : Settings.Default.StaticUpperLimit;
            toprofile.Version = fromprofile.Version;
            toprofile.VisualSignal = fromprofile.VisualSignal;
            toprofile.XScaling = fromprofile.XScaling;
            toprofile.YAxisMax = fromprofile.YAxisMax <= 10 ? 10 : fromprofile.YAxisMax;
            toprofile.YScaling = fromprofile.YScaling;
            toprofile.ZScaling = fromprofile.ZScaling;
            return toprofile;
        }

        /// <summary>
        /// Creates a profile named name that takes its settings from the profile at copyFrom. If no
        /// profile has that id, the new profile keeps the settings defaults.
        /// </summary>
        public NeuroNodeProfile CreateProfile(string name, int copyFrom)
        {
            var profiles = RetrieveProfileList();
            // The new Id is one more than the highest Id other than the working copy's. For
            // example, stored ids 1, 2 and 4 plus the working copy give 5, so an id freed by
            // deletion is reused only when it was the highest.
            var maxId = profiles.Where(x => x.Id != Constants.WorkingCopyId).Max(x => x.Id);

            var newprofile = CreateDefaultSettingsProfile(maxId + 1, name);

            var fromProfileIndex = profiles.FindIndex(x => x.Id == copyFrom);
            if (fromProfileIndex >= 0)
            {
                newprofile = CopyFromProfile(profiles[fromProfileIndex], newprofile);
            }

            // UpdateProfile reads the stored list again and appends the new profile, because its
            // Id is not present yet.
            var updatedProfiles = UpdateProfile(newprofile);
            SaveCollection(updatedProfiles);
            return newprofile;
        }

        /// <summary>
        /// Returns the selected profile, found by Id, after firmware adjustments. The adjusted
        /// object is not saved, so the stored profile keeps its original values.
        /// </summary>
        public NeuroNodeProfile RetrieveAllSettings(FirmwareVersionSeries firmwareVersionSeries)
        {
            var profiles = RetrieveProfileList();
            if (profiles == null || profiles.Count == 0)
            {
                profiles.Add(CreateDefaultSettingsProfile(Constants.DefaultId, "Default"));
                SaveCollection(profiles);
            }

            var profileIndex = profiles.FindIndex(prf => prf.Id == Id);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            return UpdateForFirmware(profiles[profileIndex], firmwareVersionSeries);
        }

        /// <summary>
        /// Same as RetrieveAllSettings, but always for the working copy, whatever the selection.
        /// </summary>
        public NeuroNodeProfile RetrieveWorkingCopy(FirmwareVersionSeries firmwareVersionSeries)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if(x < 0)
            {
                throw new Exception("Profile not found");
            }

            return UpdateForFirmware(profiles[x], firmwareVersionSeries);
        }

        /// <summary>
        /// Adjusts a profile in memory for the connected firmware series and records which features
        /// that series supports; nothing is saved. For series H, the AdvancedSwitch mode follows
        /// the LongPress flag. For L and later, the LongPress flag follows AdvancedSwitch and
        /// DeltaActivity is cleared.
        /// </summary>
        public NeuroNodeProfile UpdateForFirmware(NeuroNodeProfile profile, FirmwareVersionSeries firmwareVersionSeries)
        {
            // dao data values
            // --------------------------------------
            // dao data maximum profile settings for Y-Axis when loaded independent of device connection
            profile.YAxisMax = profile.YAxisMax <= 10 ? 10 : profile.YAxisMax;
            // Uses the same floors as CopyFromProfile: a YAxisMax of 5 becomes 10 and a
            // SpatialYAxisMax of 8 becomes 100.
            profile.SpatialYAxisMax = profile.SpatialYAxisMax <= 10 ? 100 : profile.SpatialYAxisMax;

            _accelSwitchingIsSupported = FirmwareFeature.SupportsAccelSwitching(firmwareVersionSeries);
            _advancedSwitchingIsSupported = FirmwareFeature.SupportsAdvancedSwitching(firmwareVersionSeries);

            // override calculations
            if (firmwareVersionSeries == FirmwareVersionSeries.H)
            {
                // LongPress true gives the LongPress mode; false gives Off, which replaces any
                // other stored mode such as SecondHIDKey.
                profile.AdvancedSwitch = profile.LongPress ? (ushort)AdvancedSwitchingMode.LongPress : (ushort)AdvancedSwitchingMode.Off;
            }

            // Compares the enum's underlying integers, so "L and later" depends on the declaration
            // order of FirmwareVersionSeries.
            if((int)firmwareVersionSeries >= (int)FirmwareVersionSeries.L)
            {
                profile.DeltaActivity = false;
                profile.LongPress = profile.AdvancedSwitch == (ushort)AdvancedSwitchingMode.LongPress;
            }

            return profile;
        }

        /// <summary>
        /// Replaces the whole stored collection with the given list and then saves all user
        /// settings, which also stores pending changes such as CurrentActiveProfileId. Profiles not
        /// in the list are removed from storage.
        /// </summary>
        private void SaveCollection(List<NeuroNodeProfile> profileList)
        {
            // Sorting by Id fixes the stored order. Duplicate Ids are all kept, and because
            // OrderBy is stable, their relative order is unchanged.
            var orderedProfileList = profileList.OrderBy(x => x.Id);

            var profileCollection = new StringCollection();
            foreach (NeuroNodeProfile profileItem in orderedProfileList)
            {
                profileCollection.Add(JsonConvert.SerializeObject(profileItem));
            }

            Settings.Default.ProfileCollection = profileCollection;
            Settings.Default.Save();
        }

        /// <summary>
        /// Reflects the last UpdateForFirmware call on this instance, not any stored profile.
        /// </summary>
        public bool AccelSwitchingIsSupported()
        {
            return _accelSwitchingIsSupported;
        }

        /// <summary>
        /// Reads the stored selected profile, not a firmware-adjusted one, and throws when Id
        /// matches no profile.
        /// </summary>
        public bool AccelSwitchingIsEnabled()
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            return profiles[x].AccelSwitching;
        }

        public bool DynamicScalingIsEnabled()
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            return profiles[x].DynamicScaling;
        }

        /// <summary>
        /// Casts the stored ushort directly, so a value outside the enum is returned unchanged as
        /// an undefined member.
        /// </summary>
        public AdvancedSwitchingMode AdvancedSwitch()
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            return (AdvancedSwitchingMode)profiles[x].AdvancedSwitch;
        }

        /// <summary>
        /// Compares the given profile with the stored working copy or, when isWorkingCopy is false,
        /// with the profile at Id. Returns true when any field that ProfilesAreEqual checks
        /// differs, and throws when the stored profile is missing.
        /// </summary>
        public bool SettingsHaveChanged(NeuroNodeProfile profile, bool isWorkingCopy)
        {
            var profiles = RetrieveProfileList();

            if(isWorkingCopy)
            {

                var workingCopyIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
                if(workingCopyIndex < 0)
                {
                    throw new Exception("Profile not found");
                }

                return !ProfilesAreEqual(profile, profiles[workingCopyIndex]);
            }
            else
            {
                var selectedProfileIndex = profiles.FindIndex(prf => prf.Id == Id);
                if (selectedProfileIndex < 0)
                {
                    throw new Exception("Profile not found");
                }

                return !ProfilesAreEqual(profile, profiles[selectedProfileIndex]);
            }
        }

        /// <summary>
        /// Copies settings onto the selected profile through CopyFromProfile, so the stored profile
        /// gets the limit fallbacks and axis floors, has its activity fields cleared, and keeps its
        /// Id and name.
        /// </summary>
        public void UpdateAllSettings(NeuroNodeProfile profile)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if(x<0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x] = CopyFromProfile(profile, profiles[x]);
            SaveCollection(profiles);
        }

        /// <summary>
        /// Stores the given settings in the working copy and makes it the selection. The previous
        /// selection becomes LastUsedProfileId unless it already was the working copy, so the last
        /// other profile stays remembered while edits continue.
        /// </summary>
        public void UpdateWorkingCopy(NeuroNodeProfile profile)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x] = CopyFromProfile(profile, profiles[x]);
            SaveCollection(profiles);

            if (Id != Constants.WorkingCopyId)
            {
                Settings.Default.LastUsedProfileId = Id;
            }

            Id = Constants.WorkingCopyId;
            Settings.Default.CurrentActiveProfileId = Id;
            // SaveCollection above already stored the profiles; this call stores the changed
            // selection ids.
            Settings.Default.Save();
        }

        /// <summary>
        /// Like the other single-field Update methods, this edits only the working copy, writes the
        /// values as given with none of the CopyFromProfile fallbacks, and saves the whole
        /// collection.
        /// </summary>
        public void UpdateSwitchSettings(bool switching, byte sampleRate, byte sensitivity)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].AccelSwitching = switching;
            profiles[x].SampleRate = sampleRate;
            profiles[x].Sensitivity = sensitivity;
            SaveCollection(profiles);
        }

        /// <summary>
        /// The three scaling bytes are written together, so a partial update needs the current
        /// values passed back for the other two axes.
        /// </summary>
        public void UpdateScaling(byte x, byte y, byte z)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].XScaling = x;
            profiles[profileIndex].YScaling = y;
            profiles[profileIndex].ZScaling = z;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Sets the threshold and signal-off pair of the working copy together; no ordering between
        /// the two values is enforced.
        /// </summary>
        public void UpdateStaticSettings(double threshold, double signalOff)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].StaticThreshold = threshold;
            profiles[profileIndex].StaticSignalOff = signalOff;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Same pattern as UpdateStaticSettings, but for the pair of StaticAccel fields.
        /// </summary>
        public void UpdateStaticAccelSettings(double threshold, double signalOff)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].StaticAccelThreshold = threshold;
            profiles[profileIndex].StaticAccelSignalOff = signalOff;
            SaveCollection(profiles);
        }

        /// <summary>
        /// A single field of the working copy; the selected profile changes only when the working
        /// copy is later copied onto it.
        /// </summary>
        public void UpdateDynamicThreshold(double threshold)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].DynamicThreshold = threshold;
            SaveCollection(profiles);
        }

        public void UpdateDynamicAccelThreshold(double threshold)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].DynamicAccelThreshold = threshold;
            SaveCollection(profiles);
        }

        public void UpdateDynamicSignalOff(double signalOff)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].DynamicSignalOff = signalOff;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Changing DynamicScaling here does not move existing limits; UpdateUpperLimit decides
        /// which limit field to write from the flags its caller passes.
        /// </summary>
        public void UpdateDynamicScaling(bool dynamicScaling)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].DynamicScaling = dynamicScaling;
            SaveCollection(profiles);
        }

        public void UpdateAutoBaseline(bool autoBaseline)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[profileIndex].AutoBaseline = autoBaseline;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Keeps AdvancedSwitch and the LongPress flag in step: LongPress is true only for the
        /// LongPress mode. A value matching none of the four cases changes nothing, but the list is
        /// still saved.
        /// </summary>
        public void UpdateLongPress(ushort longPress)
        {
            var profiles = RetrieveProfileList();
            var profileIndex = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (profileIndex < 0)
            {
                throw new Exception("Profile not found");
            }

            switch (longPress)
            {
                case (ushort)AdvancedSwitchingMode.Off:
                    {
                        profiles[profileIndex].AdvancedSwitch = (ushort)AdvancedSwitchingMode.Off;
                        profiles[profileIndex].LongPress = false;
                        break;
                    }
                case (ushort)AdvancedSwitchingMode.LongPress:
                    {
                        profiles[profileIndex].AdvancedSwitch = (ushort)AdvancedSwitchingMode.LongPress;
                        profiles[profileIndex].LongPress = true;
                        break;
                    }
                case (ushort)AdvancedSwitchingMode.SecondHIDKey:
                    {
                        profiles[profileIndex].AdvancedSwitch = (ushort)AdvancedSwitchingMode.SecondHIDKey;
                        profiles[profileIndex].LongPress = false;
                        break;
                    }
                case (ushort)AdvancedSwitchingMode.UpperLimit:
                    {
                        profiles[profileIndex].AdvancedSwitch = (ushort)AdvancedSwitchingMode.UpperLimit;
                        profiles[profileIndex].LongPress = false;
                        break;
                    }
            }

            SaveCollection(profiles);
        }

        /// <summary>
        /// Stores the value as given, with no range check.
        /// </summary>
        public void UpdateIgnoreRepeat(ushort millis)
        {
            var profiles = RetrieveProfileList();

            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].IgnoreRepeat = millis;
            SaveCollection(profiles);
        }

        public void UpdateShakeToWake(ushort millis)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].ShakeToWake = millis;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Sends one limit to one of four fields by the two flags: accel and dynamic go to
        /// DynamicAccelUpperLimit, accel only to StaticAccelUpperLimit, dynamic only to
        /// DynamicUpperLimit, and neither to StaticUpperLimit. The profile's own AccelSwitching and
        /// DynamicScaling are not consulted.
        /// </summary>
        public void UpdateUpperLimit(double upperLimit, bool AccelSwitching, bool DynamicScaling)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            if(AccelSwitching)
            {
                if(DynamicScaling)
                {
                    profiles[x].DynamicAccelUpperLimit = upperLimit;
                }
                else
                {
                    profiles[x].StaticAccelUpperLimit = upperLimit;
                }
            }
            else 
            {
                if(DynamicScaling)
                {
                    profiles[x].DynamicUpperLimit = upperLimit;
                }
                else
                {
                    profiles[x].StaticUpperLimit = upperLimit;
                }
            }

            SaveCollection(profiles);
        }

        /// <summary>
        /// Stores the delay as given; a value of zero is kept, unlike the upper-limit fallbacks in
        /// CopyFromProfile.
        /// </summary>
        public void UpdateKeypressDelay(ushort millis)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].KeypressDelay = millis;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Sets AdvancedSwitch alone. Unlike UpdateLongPress, the LongPress flag is not changed;
        /// UpdateForFirmware brings it back in step for L and later series.
        /// </summary>
        public void UpdateAdvancedSwitch(ushort advancedSwitch)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].AdvancedSwitch = advancedSwitch;
            SaveCollection(profiles);
        }

        public void UpdateDynamicScalingWindow(ushort millis)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].DynamicScalingWindow = millis;
            SaveCollection(profiles);
        }

        /// <summary>
        /// The key string is stored as given, without validation.
        /// </summary>
        public void UpdateHIDKey(string hidKey)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].HIDKey = hidKey;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Writes SecondHIDKey, the key used by the SecondHIDKey advanced-switching mode, as given.
        /// </summary>
        public void UpdateAdvancedHIDKey(string hidKey)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (x < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[x].SecondHIDKey = hidKey;
            SaveCollection(profiles);
        }

        /// <summary>
        /// Writes the mode to both the selected profile and the working copy before a single save;
        /// when Id is the working copy, both lookups find the same entry. A missing selection
        /// throws before anything is changed.
        /// </summary>
        public void UpdateMode(string mode)
        {
            var profiles = RetrieveProfileList();
            var x = profiles.FindIndex(prf => prf.Id == Id);
            if (x < 0)
            {
                throw new Exception("Current Profile not found");
            }

            profiles[x].Mode = mode;

            var y = profiles.FindIndex(prf => prf.Id == Constants.WorkingCopyId);
            if (y < 0)
            {
                throw new Exception("Profile not found");
            }

            profiles[y].Mode = mode;

            SaveCollection(profiles);
        }

        /// <summary>
        /// Returns the previous version's value of a setting, or the provided value when none of that type exists
        /// </summary>
        /// <typeparam name="T">The type of setting</typeparam>
        /// <param name="setting">The value to return when no previous value is found</param>
        /// <param name="settingname">The name of the setting (e.g. "RxOrientation")</param>
        private T GetPrevious<T>(T setting, string settingname)
        {
            // GetPreviousVersion reads this setting's value from the previous application
            // version's user settings. The type test makes a value of any other type fall back to
            // the given one: with a previous string value, GetPrevious(5, name) returns 5.
            object prev = Settings.Default.GetPreviousVersion(settingname);

            if (prev != null && prev is T)
            {
                return (T)prev;
            }

            return setting;
        }

        /// <summary>
        /// Returns false without changing anything; the constructor chooses its branch on this
        /// result.
        /// </summary>
        public bool UpgradeUserConfig()
        {
            return false;
        }
    }
}
