// Stand-in for MahApps.Metro.Controls.Dialogs.MessageDialogResult: the button the user chose in a message dialog.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Unlike MahApps, this has no Canceled or auxiliary values.
    /// </summary>
    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }
}
