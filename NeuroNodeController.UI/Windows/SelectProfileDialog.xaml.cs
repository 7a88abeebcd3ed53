/*
 * Modal dialog that lets the user pick one entry from a bound list of profile name and id pairs.
 * SelectedProfile and ProfileList raise PropertyChanged for XAML binding. OK closes the dialog
 * with a true DialogResult only once a profile is selected; otherwise a localized message appears
 * and the dialog remains open.
 */
#region Usings

using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using NeuroNodeController.Localization.Extensions;

#endregion

namespace NeuroNodeController.UI.Windows
{
    /// <summary>
    ///     Interaction logic for SelectProfileDialog.xaml
    /// </summary>

    public partial class SelectProfileDialog : Window, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Key is the profile name and Value its numeric id.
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

        /// <summary>
        /// KeyValuePair is a struct, so with nothing selected this holds the default pair, whose
        /// Key is null.
        /// </summary>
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
        #endregion

        public SelectProfileDialog()
        {
            InitializeComponent();
            ErrorMessage.Content = string.Empty;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            ErrorMessage.Content = string.Empty;

            // A null or empty key means no real selection, as with the default pair.
            if (string.IsNullOrEmpty(SelectedProfile.Key))
            {
                ErrorMessage.Content = ResourceProvider.Get("PleaseSelectAProfile");
                e.Handled = false;
                return;
            }

            DialogResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Event invoked when OnProperyChanged using MVVM convention
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Does nothing until a binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
