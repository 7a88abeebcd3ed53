/*
 * Carries the chosen chart tab to an event handler. The selection is fixed once the object is
 * constructed.
 */
using NeuroNodeController.UI.Models;

namespace NeuroNodeController.UI.EventArgs
{
    public class ChartTabSelectionArgs : System.EventArgs
    {
        public ChartTabSelection Selection { get; }

        public ChartTabSelectionArgs(ChartTabSelection selection)
        {
            Selection = selection;
        }
    }
}
