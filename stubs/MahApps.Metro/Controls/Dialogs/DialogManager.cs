// Stand-in for MahApps.Metro.Controls.Dialogs.DialogManager: message dialogs are shown as System.Windows.MessageBox,
// progress dialogs as a small window of their own (see ProgressDialogController).
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        // MessageBox cannot rename its buttons, so the settings' button texts are not shown: it keeps OK or Yes/No.
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.YesNo : MessageBoxButton.OK;

            var result = await window.Dispatcher.InvokeAsync(() => MessageBox.Show(window, message, title, buttons));

            // Anything else maps to Negative. MahApps can also report Canceled or an auxiliary
            // button.
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative;
        }

        public static async Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return await window.Dispatcher.InvokeAsync(() => new ProgressDialogController(window, title, message, isCancelable, settings));
        }
    }
}
