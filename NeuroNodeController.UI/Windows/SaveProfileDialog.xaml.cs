/*
 * Modal dialog that asks where and under what name to save a profile. Check-box, name and
 * selection state live in notifying properties for XAML binding, and the advanced link toggles the
 * check boxes for saving the profile and saving to the unit. OK checks that at least one target is
 * chosen, that a name or selection exists, and that a new name does not match a listed profile
 * when case is ignored. A match reveals a confirm button whose handler repeats the checks without
 * the name test. Setting DialogResult to true closes the dialog with success.
 */
#region Usings

using System;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeuroNodeController.UI.Models;
using NeuroNodeController.Data.Models;
using System.Collections.ObjectModel;
using NeuroNodeController.Localization.Extensions;

#endregion

namespace NeuroNodeController.UI.Windows
{
    /// <summary>
    ///     Interaction logic for SaveProfileDialog.xaml
    /// </summary>

    public partial class SaveProfileDialog : Window, INotifyPropertyChanged
    {
        #region Properties

        private ProfileState _profileState;
        public ProfileState ProfileState
        {
            get { return _profileState; }
            set
            {
                _profileState = value;
                OnPropertyChanged("ProfileState");
            }
        }

        private bool _saveProfile;
        public bool SaveProfile
        {
            get { return _saveProfile; }
            set
            {
                _saveProfile = value;
                OnPropertyChanged("SaveProfile");
            }
        }

        private bool _saveToDevice;
        public bool SaveToDevice
        {
            get { return _saveToDevice; }
            set
            {
                _saveToDevice = value;
                OnPropertyChanged("SaveToDevice");
            }
        }
        /// <summary>
        /// Tracks whether the advanced check boxes are shown; AdvancedLink_Click flips it together
        /// with their visibility.
        /// </summary>
        private bool _doShowAdvanced;
        public bool DoShowAdvanced
        {
            get { return _doShowAdvanced; }
            set
            {
                _doShowAdvanced = value;
                OnPropertyChanged("DoShowAdvanced");
            }
        }

        private string _newprofilename;
        public string NewProfileName
        {
            get { return _newprofilename; }
            set
            {
                _newprofilename = value;
                OnPropertyChanged("NewProfileName");
                //if default user
                if ((SelectedProfile.Key == "Default" && value =="Default"))
                {
                    // OK is disabled only when the selected entry's key and the typed name are
                    // both "Default". Any other edit re-enables it, even after
                    // SelectedProfile_SelectionChanged disabled it.
                    btnDialogOk.IsEnabled = false;
                }
                else //if not default user
                {
                    btnDialogOk.IsEnabled = true;
                }
            }

        }
        /// <summary>
        /// Key is the profile name and Value its numeric id; keys are compared against
        /// NewProfileName, ignoring case, when OK is clicked.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> _profileList;
        public ObservableCollection<KeyValuePair<string, int>> ProfileList
        {
            get { return _profileList; }
            set
            {
                _profileList = value;
                OnPropertyChanged("ProfileList");
            }
        }

        private KeyValuePair<string, int> _selectedProfile;
        public KeyValuePair<string, int> SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// Handler for the OnPropertyChanged event (MVVM)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name the dialog opened for; a new name equal to it, ignoring case, skips the duplicate
        /// check.
        /// </summary>
        private string _preSelectedProfile;
        public string PreSelectedProfile
        {
            get { return _preSelectedProfile; }
            set
            {
                _preSelectedProfile = value;
                OnPropertyChanged("PreSelectedProfile");
            }
        }

        #endregion

        /// <summary>
        /// prfName is matched against ProfileList keys only if the list already holds entries at
        /// this point; when several keys match, the last one ends up selected.
        /// </summary>
        public SaveProfileDialog(string prfName)
        {
            InitializeComponent();

            ErrorMessage.Content = string.Empty;

            //default check these box for convenience, as users just want to simply save profiles most of the time.
            SaveProfile = true;
            SaveToDevice = true;
            DoShowAdvanced = false;

            if (ProfileList != null)
            {
                if (ProfileList.Count > 0)
                {
                    foreach (KeyValuePair<string, int> item in this.ProfileList)
                    {
                        if (item.Key == prfName)
                        {
                            this.SelectedProfile = item;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Toggles the separator and both save check boxes between visible and collapsed, keeping
        /// DoShowAdvanced in step with what is shown.
        /// </summary>
        private void AdvancedLink_Click(object sender, RoutedEventArgs e)
        {
            if (!DoShowAdvanced)
            {
                HR.Visibility = Visibility.Visible;
                DoSaveProfile.Visibility = Visibility.Visible;
                DoSaveToUnit.Visibility = Visibility.Visible;
                DoShowAdvanced = true;
            }
            else
            {
                HR.Visibility = Visibility.Collapsed;
                DoSaveProfile.Visibility = Visibility.Collapsed;
                DoSaveToUnit.Visibility = Visibility.Collapsed;
                DoShowAdvanced = false;
            }
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            ErrorMessage.Content = string.Empty;

            // With both targets unchecked nothing would be saved, so the dialog stays open and
            // shows an error.
            if (SaveProfile == false && SaveToDevice == false)
            {
                ErrorMessage.Content = ResourceProvider.Get("YouMustChooseSave");
                e.Handled = false;
                return;
            }

            // An empty typed name is rejected only when no existing profile is selected either.
            if (this.DoSaveProfile.IsChecked == true && String.IsNullOrEmpty(NewProfileName))
            {
                if (String.IsNullOrEmpty(SelectedProfile.Key))
                {
                    ErrorMessage.Content = ResourceProvider.Get("ProfileNameIsRequired");
                    e.Handled = false;
                    return;
                }
            }

            if (!String.IsNullOrEmpty(NewProfileName) && _preSelectedProfile != null)
            { 

                // Example: opened for "Home", typed "work", list holds "Work". The names differ,
                // so the loop finds "Work", shows the exists message with that key, reveals the
                // confirm button and returns without closing.
                if (NewProfileName.ToLower() != _preSelectedProfile.ToLower())
                {
                    bool bSaveConfirmation = false;
                    foreach (KeyValuePair<string, int> item in this.ProfileList)
                    {
                        if (item.Key.ToLower() == NewProfileName.ToLower())
                        {
                            ErrorMessage.Content = string.Format(ResourceProvider.Get("ProfileAlreadyExists"), item.Key);
                            e.Handled = false;
                            btnDialogConfirm.Visibility = Visibility.Visible;
                            bSaveConfirmation = true;
                            return;
                        }
                    }
                    // Reached only when no listed key matched, so a confirm button shown by an
                    // earlier attempt is hidden again.
                    if (bSaveConfirmation == false)
                        btnDialogConfirm.Visibility = Visibility.Hidden;
                }
            }

            
            // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
            e.Handled = true;
        }


        /// <summary>
        /// Runs the same checks as OK minus the duplicate-name test, letting the user accept a name
        /// that matches an existing profile.
        /// </summary>
        private void btnDialogConfirm_Click(object sender, RoutedEventArgs e)
        {
            ErrorMessage.Content = string.Empty;

            if (SaveProfile == false && SaveToDevice == false)
            {
                ErrorMessage.Content = ResourceProvider.Get("YouMustChooseSave");
                e.Handled = false;
                return;
            }

            if (this.DoSaveProfile.IsChecked == true && String.IsNullOrEmpty(NewProfileName))
            {
                if (String.IsNullOrEmpty(SelectedProfile.Key))
                {
                    ErrorMessage.Content = ResourceProvider.Get("ProfileNameIsRequired");
                    e.Handled = false;
                    return;
                }
            }

            DialogResult = true;
            e.Handled = true;
        }
        /// <summary>
        /// Event invoked when OnProperyChanged using MVVM convention
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // The null-conditional call means raising the event before any binding subscribes does
            // nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Selecting the entry whose id equals Constants.DefaultId disables OK; typing into
        /// NewProfileName can re-enable it through that property's setter.
        /// </summary>
        private void SelectedProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedProfile.Value == Constants.DefaultId) //default account
            {
                btnDialogOk.IsEnabled = false; //disable save button
            }
            else
            {
                btnDialogOk.IsEnabled = true;
            }
        }
    }
}
