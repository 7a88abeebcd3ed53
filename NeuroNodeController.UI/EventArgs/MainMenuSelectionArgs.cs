/*
 * Carries the chosen main-menu entry to an event handler. The selection is fixed once the object
 * is constructed.
 */
using NeuroNodeController.UI.Models;

namespace NeuroNodeController.UI.EventArgs
{
    public class MainMenuSelectionArgs : System.EventArgs
    {
        public MainMenuSelection Selection { get; }

        public MainMenuSelectionArgs(MainMenuSelection selection)
        {
            Selection = selection;
        }
    }
}
