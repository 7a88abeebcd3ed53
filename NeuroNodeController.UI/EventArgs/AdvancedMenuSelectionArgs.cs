/*
 * Carries the chosen advanced-menu entry to an event handler. The selection is set once in the
 * constructor and cannot change afterwards.
 */
using NeuroNodeController.UI.Models;

namespace NeuroNodeController.UI.EventArgs
{
    public class AdvancedMenuSelectionArgs : System.EventArgs
    {
        public AdvancedMenuSelection Selection { get; }

        public AdvancedMenuSelectionArgs(AdvancedMenuSelection selection)
        {
            Selection = selection;
        }
    }
}
