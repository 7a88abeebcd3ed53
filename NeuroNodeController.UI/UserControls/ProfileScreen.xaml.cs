/*
 * Shows saved profiles as name and id pairs and lets the user delete the selected one after a yes
 * or no confirmation dialog. The control is its own DataContext and raises PropertyChanged when
 * ProfileList, SelectedProfile or ProfileState is replaced. The host must assign
 * NeuroNodeProfileDao and ProfileList before a delete, because the handler calls through both
 * without checks. After a confirmed delete, the list is refilled in place from the profiles the
 * DAO returns, and a new selection is chosen.
 */
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using NeuroNodeController.Localization.Extensions;
using NeuroNodeController.UI.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace NeuroNodeController.UI.UserControls
{
    public partial class ProfileScreen : UserControl, INotifyPropertyChanged
    {
        #region Private member data
        /// <summary>
        /// Backing store for ProfileList; assigning this field directly skips the change
        /// notification.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> _profileList;
        #endregion

        #region Properties
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }
        public ObservableCollection<KeyValuePair<string, int>> ProfileList
        {
            get { return _profileList; }
            // Replacing the whole collection notifies bindings, while adds and removes inside it
            // are reported by the ObservableCollection itself.
            set
            {
                    _profileList = value;
                    NotifyPropertyChanged("ProfileList");
            }
        }

        private KeyValuePair<string, int> _selectedProfile;
        public KeyValuePair<string, int> SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                _selectedProfile = value;

                NotifyPropertyChanged("SelectedProfile");
            }
        }

        private ProfileState _profileState;
        public ProfileState ProfileState
        {
            get { return _profileState; }
            set {
                _profileState = value;
                NotifyPropertyChanged("ProfileState");
            }
        }

        public bool IsValid { get; set; } = true;
        #endregion

        #region Constructor
        public ProfileScreen()
        {
            InitializeComponent();
            // Lets the XAML bindings resolve against this control's own properties.
            DataContext = this;
        }
        #endregion

        #region INotifyPropertyChanged Stuff
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Methods

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            List<NeuroNodeProfile> profileList = NeuroNodeProfileDao.RetrieveProfileList();
            // Profiles are matched by Id against the Value half of the selected pair; the Key half
            // is the display name.
            int profileIdx = profileList.FindIndex(x => x.Id == SelectedProfile.Value);

            var dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings()
            {
                AffirmativeButtonText = ResourceProvider.Get("Yes").ToUpper(),
                NegativeButtonText = ResourceProvider.Get("No").ToUpper()
            };

            // The await keeps the UI responsive while the dialog is open; the profile found above
            // is the one named in the prompt and later deleted.
            var result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync((MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow, ResourceProvider.Get("DeleteProfile"), string.Format(ResourceProvider.Get("DeleteProfileConfirm"), profileList[profileIdx].Name),
                MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, dialogSettings);

            if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
            {
                List<NeuroNodeProfile> newProfileList = NeuroNodeProfileDao.DeleteProfile(profileList[profileIdx].Id);

                // Cleared and refilled rather than replaced, so bindings keep the same collection
                // instance.
                ProfileList.Clear();

                foreach (NeuroNodeProfile element in newProfileList)
                {
                    KeyValuePair<string, int> kvp = new KeyValuePair<string, int>(element.Name, element.Id);

                    if (element.Id != Constants.WorkingCopyId) // Hide Default profile
                        ProfileList.Add(kvp);

                    // Each element whose id is not DefaultId overwrites the selection, so after
                    // the loop it holds the last such profile in the DAO's list, whether or not
                    // that profile was added.
                    if (element.Id != Constants.DefaultId)
                        SelectedProfile = kvp;
                }

                // If the refilled list contains the DefaultId profile, the selection switches to
                // it; otherwise the choice from the first loop stands.
                foreach (KeyValuePair<string, int> kvp in ProfileList)
                {
                    if (kvp.Value == Constants.DefaultId)
                        SelectedProfile = kvp;
                }
            }
        }


        #endregion

    }
}
