// Stand-in for MahApps.Metro.Controls.Dialogs.MetroDialogSettings: the button texts a dialog is asked to show.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Only button texts here; MahApps' settings hold many more options.
    /// </summary>
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
    }
}
