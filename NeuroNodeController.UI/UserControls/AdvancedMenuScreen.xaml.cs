/*
 * Backs an advanced menu control whose buttons mostly hand the choice to a host. The settings,
 * commands, beta and Bluetooth clicks raise OnAdvancedMenuSelection with a matching
 * AdvancedMenuSelection value and do nothing else. The telemetry button instead flips
 * RecordTelemetry on the shared Connection, and the update button shows a MahApps message dialog
 * picked by UpdateAvailable. UpdateAvailable, TelemetryOn and UpdateText raise PropertyChanged for
 * the XAML bindings, and RefreshMenuOptions reloads all three from saved settings and the
 * connection.
 */
using System.Windows;
using System.Windows.Controls;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.UI.EventArgs;
using NeuroNodeController.UI.Models;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.Localization.Extensions;
using LanguageResources = NeuroNodeController.Localization.Resources;

namespace NeuroNodeController.UI.UserControls
{
    /// <summary>
    /// Interaction logic for AdvancedMenuScreen.xaml
    /// </summary>
    public partial class AdvancedMenuScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; assign through the properties so every change raises PropertyChanged.
        /// </summary>
        private bool _updateAvailable;
        private bool _telemetryOn;
        private string _updateText;
        /// <summary>
        /// Set by the host after construction; the telemetry click reads and writes it directly, so
        /// it has to be assigned before that button is used.
        /// </summary>
        public INeuroNodeConnection Connection { get; set; }

        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _updateAvailable = value;
                OnPropertyChanged("UpdateAvailable");
            }
        }

        public bool TelemetryOn
        {
            get { return _telemetryOn; }
            set
            {
                _telemetryOn = value;
                OnPropertyChanged("TelemetryOn");
            }
        }

        public string UpdateText
        {
            get { return _updateText; }
            set
            {
                _updateText = value;
                OnPropertyChanged("UpdateText");
            }
        }


        public AdvancedMenuScreen()
        {
            // Runs before InitializeComponent so the bound values exist when the XAML loads;
            // Connection is still null here, so TelemetryOn starts false until RefreshMenuOptions
            // is called again.
            RefreshMenuOptions();
            InitializeComponent();
        }

        public event EventHandler<AdvancedMenuSelectionArgs> OnAdvancedMenuSelection;

        public event PropertyChangedEventHandler PropertyChanged;

        private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            OnAdvancedMenuSelection?.Invoke(this, new AdvancedMenuSelectionArgs(AdvancedMenuSelection.ADVANCED_SETTINGS));
        }

        private void AdHocCommandsButton_Click(object sender, RoutedEventArgs e)
        {
            OnAdvancedMenuSelection?.Invoke(this, new AdvancedMenuSelectionArgs(AdvancedMenuSelection.COMMANDS));
        }

        private void RecordTelemetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggle first, then copy the connection's value back rather than a local flag, so the
            // screen shows whatever the connection ended up holding.
            Connection.RecordTelemetry = !Connection.RecordTelemetry;

            TelemetryOn = Connection.RecordTelemetry;
        }

        private void BetaFeaturesButton_Click(object sender, RoutedEventArgs e)
        {
            OnAdvancedMenuSelection?.Invoke(this, new AdvancedMenuSelectionArgs(AdvancedMenuSelection.BETA));
        }

        private async void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            // UpdateAvailable reflects the saved setting as of the last RefreshMenuOptions call,
            // not a live check.
            if (UpdateAvailable)
            {
                await UpdateNeuroNodeAsync();
            }
            else
            {
                await NoUpdateAvailableAsync();
            }
        }

        public void RefreshMenuOptions()
        {
            UpdateAvailable = Properties.Settings.Default.UpdateAvailable;
            // For example, a saved UpdateAvailable of true shows the localized UpdatesAvailable
            // text; false shows CheckForUpdates.
            UpdateText = UpdateAvailable ? ResourceProvider.Get("UpdatesAvailable") : ResourceProvider.Get("CheckForUpdates");
            // A null Connection counts as telemetry off instead of throwing.
            TelemetryOn = Connection != null && Connection.RecordTelemetry;
        }

        private async Task UpdateNeuroNodeAsync()
        {
            var settings = new MetroDialogSettings { AffirmativeButtonText = ResourceProvider.Get("Yes"), NegativeButtonText = ResourceProvider.Get("No") };

            // Shows a localized Yes/No confirmation over the application's main window.
            MessageDialogResult result = await DialogManager.ShowMessageAsync(
                Application.Current.MainWindow as MetroWindow, 
                ResourceProvider.Get("ConfirmUpdate"), 
                ResourceProvider.Get("ConfirmUpdatePrompt"), 
                MessageDialogStyle.AffirmativeAndNegative, 
                settings);
        }

        private async Task NoUpdateAvailableAsync()
        {
            // Single-button notice used when the saved setting says no update is available.
            MessageDialogResult result = await DialogManager.ShowMessageAsync(
                Application.Current.MainWindow as MetroWindow, 
                ResourceProvider.Get("UpdateNotAvailable"), 
                ResourceProvider.Get("UpdateNotAvailableText"), 
                MessageDialogStyle.Affirmative);
        }

        private void BluetoothButton_Click(object sender, RoutedEventArgs e)
        {
            OnAdvancedMenuSelection?.Invoke(this, new AdvancedMenuSelectionArgs(AdvancedMenuSelection.BLUETOOTH));
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // A null propertyName, the default, tells WPF bindings that all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
