/*
 * Runs the connect flow as a sequence of MahApps dialogs over the main window. Clicking Connect
 * disables the button, opens a cancelable progress dialog and calls Connect; events from the
 * connection then close that dialog, show failure or pairing prompts, and reopen it while
 * searching or pairing continues. A timer advances the dialog's progress every 100 ms, and when it
 * reaches PROGRESS_MAX the attempt is cancelled and a timeout message shown. The dialog controller
 * and the timer are shared by all handlers, and CloseConnectingDialog is the one place that stops
 * the timer and clears the dialog. The connection must be assigned before Connect is clicked.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Localization.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NeuroNodeController.UI.UserControls
{
    public partial class ConnectScreen : UserControl
    {
        /// <summary>
        /// With PROGRESS_MAX at 200 ticks of 100 ms, a connect attempt times out after about 20
        /// seconds.
        /// </summary>
        private static readonly TimeSpan UPDATE_PROGRESS_INTERVAL = TimeSpan.FromMilliseconds(100.0);
        private static readonly double PROGRESS_MAX = 200.0;

        private INeuroNodeConnection _connection;
        private ProgressDialogController _dialogController;
        private Timer _progressTimer;
        private double _progress;

        public INeuroNodeConnection Connection
        {
            set
            {
                _connection = value;
                // Removing each handler before adding it keeps these three from being attached
                // twice when the same connection is assigned again.
                _connection.ConnectionAttemptFailed -= OnConnectionAttemptFailed;
                _connection.ConnectionAttemptFailed += OnConnectionAttemptFailed;
                _connection.BluetoothPairingRequest -= OnBluetoothPairingRequest;
                _connection.BluetoothPairingRequest += OnBluetoothPairingRequest;
                _connection.PairingAttemptFailed -= OnPairingAttemptFailed;
                _connection.PairingAttemptFailed += OnPairingAttemptFailed;
                _connection.ProgressChanged += OnConnectionProgressChanged;
            }
        }

        private void OnConnectionProgressChanged(object sender, ConnectionProgressChangedEventArgs args)
        {
            // Connection events can arrive off the UI thread, so dialog updates are marshalled
            // through the Dispatcher.
            Dispatcher.Invoke(() =>
            {
                SetStatus(args.Message);
                if (args.Status == Bluetooth.Models.ConnectorStatus.CONNECTED)
                {
                    // Reaching CONNECTED sets the counter back to 1, so the timeout restarts from
                    // nearly zero while the dialog remains open.
                    _progress = 1.0;
                }
            });
        }

        private void SetStatus(string message)
        {
            if (_dialogController != null)
            {
                _dialogController.SetMessage(message);
            }
        }

        private void OnPairingAttemptFailed(object sender, PairingAttemptFailedEventArgs args)
        {
            Dispatcher.Invoke(async () =>
                {
                    await CloseConnectingDialog();

                    await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("PairingFailed"), args.Message);
                    await ShowConnectingDialog(ResourceProvider.Get(ResourceProvider.Get("Searching")).ToString());
                    // The connection is told the failure was confirmed only after the user
                    // dismisses the message and the searching dialog is back.
                    _connection.PairingFailureConfirmed();
                });
        }

        public ConnectScreen()
        {
            InitializeComponent();
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Closing the dialog here also stops the progress timer.
        /// </summary>
        public async void OnConnected()
        {
            await CloseConnectingDialog();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ConnectButton.IsEnabled = true;
            }
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectButton.IsEnabled = false;
            await ShowConnectingDialog(ResourceProvider.Get("Searching").ToString());
            _connection.Connect();
        }


        private async Task ShowConnectingDialog(string message)
        {
            // Awaiting the Task returned by Invoke waits until the dialog has actually been opened
            // on the UI thread.
            await Dispatcher.Invoke(async () =>
            {
                // Closing first means at most one progress dialog exists; if that close throws,
                // the field stays set and no new dialog is opened.
                await CloseConnectingDialog();

                if (_dialogController == null)
                {
                    // The final true makes the dialog cancelable, which raises Canceled and leads
                    // to OnConnectingCanceled.
                    _dialogController = await DialogManager.ShowProgressAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("Connecting").ToString(), message, true);

                    _dialogController.Canceled += OnConnectingCanceled;
                    _dialogController.Minimum = 0.0;
                    _dialogController.Maximum = PROGRESS_MAX;

                    StartProgressUpdate();
                }
            });
        }

        private void StartProgressUpdate()
        {
            StopProgressUpdate();
            _progress = 0.0;
            // A System.Threading.Timer fires on thread-pool threads, which is why UpdateProgress
            // goes through the Dispatcher.
            _progressTimer = new Timer((state) => { UpdateProgress(); }, null, UPDATE_PROGRESS_INTERVAL, UPDATE_PROGRESS_INTERVAL);
        }


        private void StopProgressUpdate()
        {
            if (_progressTimer != null)
            {
                _progressTimer.Dispose();
                _progressTimer = null;
            }
        }

        private void UpdateProgress()
        {
            Dispatcher.Invoke(async () =>
                {
                    if (_dialogController != null)
                    {
                        // The post-increment shows the current value and then adds one, so 200
                        // ticks take the bar from 0 to PROGRESS_MAX.
                        if (_progress < PROGRESS_MAX)
                            _dialogController.SetProgress(_progress++);
                        else
                        {
                            // Cancelling closes the dialog, stops the timer, re-enables the button
                            // and disconnects before the timeout message appears.
                            await CancelConnecting();

                            // Show notification dialog if we get to the end of the progress
                            await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("ConnectionTimeout"), ResourceProvider.Get("AppTimeout"));
                        }
                    }
                });
        }

        private async void OnConnectingCanceled(object sender, System.EventArgs e)
        {
            await CancelConnecting();
        }

        private async Task CancelConnecting()
        {
            await CloseConnectingDialog();
            ConnectButton.IsEnabled = true;
            _connection.Disconnect();
        }

        private async Task CloseConnectingDialog()
        {
            StopProgressUpdate();

            if (_dialogController != null)
            {
                try
                {
                    // If CloseAsync throws, the exception is swallowed and _dialogController keeps
                    // its old value.
                    await _dialogController.CloseAsync();
                    _dialogController = null;
                }
                catch (Exception)
                {
                }
            }
        }

        private async void OnConnectionAttemptFailed(object sender, ConnectionAttemptFailedEventArgs args)
        {
            await Dispatcher.Invoke(async () =>
                {
                    await CloseConnectingDialog();
                    ConnectButton.IsEnabled = true;

                    await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("ConnectionAttemptFailed"), args.Message);
                });
        }

        void OnBluetoothPairingRequest(object sender, BluetoothPairingRequestEventArgs args)
        {
            Dispatcher.Invoke(async () =>
            {
                await CloseConnectingDialog();

                // Accepting pairs with the device by its Id under a "pair with" progress dialog;
                // declining rejects that Id and returns to the searching dialog.
                if (await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, ResourceProvider.Get("PairingRequest"), string.Format("{0} {1}", args.Name, ResourceProvider.Get("LikeToPair")), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
                {
                    await ShowConnectingDialog(string.Format("{0} {1}  ....", ResourceProvider.Get("PairWith"), args.Name));
                    _connection.Pair(args.Id);
                }
                else
                {
                    await ShowConnectingDialog(ResourceProvider.Get("Searching"));
                    _connection.RejectPairing(args.Id);
                }
            });
        }
    }
}
