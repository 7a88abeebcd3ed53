/*
 * Turns clicks on the main menu's four buttons into one OnMainMenuSelection event whose arguments
 * carry the chosen MainMenuSelection value, so a host subscribes once and switches on that value
 * instead of wiring each button itself.
 */
using NeuroNodeController.UI.EventArgs;
using NeuroNodeController.UI.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NeuroNodeController.UI.UserControls
{
    public partial class MenuScreen : UserControl
    {
        #region Events
        /// <summary>
        /// Raised once per click; with no subscriber attached, the null-conditional invoke makes a
        /// click do nothing.
        /// </summary>
        public event EventHandler<MainMenuSelectionArgs> OnMainMenuSelection;
        #endregion

        #region Constructors
        public MenuScreen()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each handler differs only in the enum value it reports.
        /// </summary>
        private void GraphButton_Click(object sender, RoutedEventArgs e)
        {
            OnMainMenuSelection?.Invoke(this, new MainMenuSelectionArgs(MainMenuSelection.GRAPH));
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            OnMainMenuSelection?.Invoke(this, new MainMenuSelectionArgs(MainMenuSelection.ABOUT));
        }

        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            OnMainMenuSelection?.Invoke(this, new MainMenuSelectionArgs(MainMenuSelection.ADVANCED));
        }
        private void PowerButton_Click(object sender, RoutedEventArgs e)
        {
            OnMainMenuSelection?.Invoke(this, new MainMenuSelectionArgs(MainMenuSelection.POWER));
        }
        #endregion
    }
}
