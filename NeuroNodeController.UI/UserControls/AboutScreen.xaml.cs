/*
 * Shows device details (firmware version, serial number, battery status, max microvolts) plus the
 * caller-supplied app version. Becoming visible subscribes to Connection.InfoChanged and calls
 * Refresh, which flashes a black mask and sends four read commands. InfoChanged data is then
 * copied into the text boxes on the dispatcher thread. Becoming hidden unsubscribes again, so
 * Connection must be set before the control is first shown.
 */
#region Usings

using System;
using System.Threading;
using System.Windows;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Commands;
using System.Windows.Controls;
using System.Threading.Tasks;

#endregion

namespace NeuroNodeController.UI.UserControls
{
    /// <summary>
    ///     Interaction logic for AboutScreen.xaml
    /// </summary>
    public partial class AboutScreen
    {
        #region Public Properties

        /// <summary>
        /// Must be assigned before the screen becomes visible, because the visibility handler and
        /// Refresh use it without a null check.
        /// </summary>
        public INeuroNodeConnection Connection { get; set; }
        public string Version { get; set; }

        #endregion


        #region Constructor

        public AboutScreen()
        {
            InitializeComponent();
            // Removing before adding keeps the handler attached at most once.
            IsVisibleChanged -= OnVisibilityChanged;
            IsVisibleChanged += OnVisibilityChanged;
        }

        #endregion


        #region Events

        private async void OnInfoChanged(object sender, InfoChangedEventArgs args)
        {
            // InvokeAsync runs the text updates on the control's dispatcher thread, whichever
            // thread raised the event.
            await Dispatcher.InvokeAsync(() =>
            {
                TxtFirmwareVersion.Text = $"{args.FirmwareVersion}";
                TxtSerialNumber.Text = $"{args.SerialNumber}";
                TxtBattery.Text = $"{args.BatteryStatus}";
                TxtAppVersion.Text = $"{Version}";
                TxtMaxMicrovolts.Text = $"{args.MaxMicrovolts}";
            });
        }

        /// <summary>
        ///     Read some properties off the device
        /// </summary>
        public void Refresh()
        {
            // FlashScreen sleeps for 100 ms, so it runs on a worker task rather than blocking the
            // UI thread.
            Task.Factory.StartNew(FlashScreen);

            Connection.Send(
                Command.READ_SERIAL_NUMBER,
                Command.READ_FIRMWARE_VERSION,
                Command.READ_BATTERY_STATUS,
                Command.READ_STATIC_SETTINGS
            );
        }

        #endregion


        #region Private Methods

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                // Register when this screen comes to life
                Connection.InfoChanged += OnInfoChanged;

                Refresh();
            }
            else
            {
                // Unregister when this screen goes away to prevent memory leaks
                Connection.InfoChanged -= OnInfoChanged;
            }
        }

        private void FlashScreen()
        {
            Dispatcher.InvokeAsync(() => { BlackMask.Visibility = Visibility.Visible; });
            Thread.Sleep(100);
            Dispatcher.InvokeAsync(() => { BlackMask.Visibility = Visibility.Collapsed; });
        }

        #endregion
    }
}
