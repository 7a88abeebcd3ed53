/*
 * Carries whether auto baseline is enabled; the public setter lets a receiver change it after
 * construction.
 */
using System;

namespace NeuroNodeController.Bluetooth.EventArgs
{
    public class AutoBaselineChangedEventArgs : System.EventArgs
    {
        public bool IsEnabled { get; set; }

        public AutoBaselineChangedEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
