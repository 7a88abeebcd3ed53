// Stand-in for MahApps.Metro.Controls.Dialogs.ProgressDialogController: drives a small window, owned by the MetroWindow,
// that shows a title, a message and a progress bar, with a Cancel button when the dialog is cancelable.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly Window _dialog;
        private readonly TextBlock _message;
        private readonly ProgressBar _progressBar;
        private readonly bool _isCancelable;
        private bool _isClosing;

        public event EventHandler Canceled;

        internal ProgressDialogController(MetroWindow owner, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            _isCancelable = isCancelable;

            _message = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
            _progressBar = new ProgressBar { Minimum = 0.0, Maximum = 1.0, Height = 16 };

            var panel = new StackPanel { Margin = new Thickness(15), Width = 360 };
            panel.Children.Add(_message);
            panel.Children.Add(_progressBar);

            if (isCancelable)
            {
                var cancelButton = new Button
                {
                    Content = settings?.NegativeButtonText ?? "Cancel",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 15, 0, 0),
                    Padding = new Thickness(15, 3, 15, 3)
                };
                cancelButton.Click += (sender, e) => OnCanceled();
                panel.Children.Add(cancelButton);
            }

            _dialog = new Window
            {
                Title = title,
                Content = panel,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            _dialog.Closing += OnDialogClosing;
            _dialog.Show();
        }

        /// <summary>
        /// Minimum and Maximum can only be set here; in MahApps they can also be read.
        /// </summary>
        public double Minimum
        {
            set { _dialog.Dispatcher.Invoke(() => _progressBar.Minimum = value); }
        }

        public double Maximum
        {
            set { _dialog.Dispatcher.Invoke(() => _progressBar.Maximum = value); }
        }

        public void SetMessage(string message)
        {
            _dialog.Dispatcher.Invoke(() => _message.Text = message);
        }

        /// <summary>
        /// The ProgressBar clamps an out-of-range value here, whereas MahApps throws
        /// ArgumentOutOfRangeException for a value outside Minimum and Maximum.
        /// </summary>
        public void SetProgress(double value)
        {
            _dialog.Dispatcher.Invoke(() => _progressBar.Value = value);
        }

        public Task CloseAsync()
        {
            return _dialog.Dispatcher.InvokeAsync(() =>
            {
                _isClosing = true;
                _dialog.Close();
            }).Task;
        }

        // The dialog goes away only through CloseAsync; closing its window counts as Cancel, as the Cancel button does.
        private void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_isClosing)
            {
                e.Cancel = true;
                OnCanceled();
            }
        }

        private void OnCanceled()
        {
            if (_isCancelable)
            {
                Canceled?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
