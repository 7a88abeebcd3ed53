/*
 * Collects a four-digit PIN from an on-screen keypad, shows progress on four indicator images and
 * reports the outcome through events. Digit buttons feed OnClick, which appends to the shared pin
 * string and calls CheckPin as soon as the fourth digit arrives. CheckPin either raises
 * PinAccepted or clears the entry and raises PinRejected. Each change to pin is followed by
 * UpdateSelections, and the entry is wiped whenever the control becomes visible.
 */
using NeuroNodeController.UI.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace NeuroNodeController.UI.UserControls
{

    /// <summary>
    /// Interaction logic for PinScreen.xaml
    /// </summary>
    public partial class PinScreen : UserControl
    {
        #region Private member data
        /// <summary>
        /// Read from application settings once, when the control is constructed, and held for the
        /// life of this instance.
        /// </summary>
        private readonly string VALID_PIN = Settings.Default.CommandsPin;
        private readonly BitmapImage _radioOffImage = new BitmapImage(new Uri("/Images/radio-off.png", UriKind.Relative));
        private readonly BitmapImage _radioOnImage = new BitmapImage(new Uri("/Images/radio-on.png", UriKind.Relative));

        /// <summary>
        /// Digits entered so far, in order; its length, from 0 to 4, drives the indicators.
        /// </summary>
        private string pin = "";
        #endregion

        #region Events
        public event EventHandler<System.EventArgs> Cancel;
        public event EventHandler<System.EventArgs> PinAccepted;
        public event EventHandler<System.EventArgs> PinRejected;
        #endregion

        #region Constructor
        public PinScreen()
        {
            InitializeComponent();
            this.IsVisibleChanged += OnIsVisibleChanged;
        }
        #endregion

        #region Methods

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible resets, so each showing starts empty, including after an
            // accepted PIN left four digits in place.
            if ((bool)e.NewValue)
            {
                // Clear PIN
                pin = "";
                UpdateSelections();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel?.Invoke(this, new System.EventArgs());
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on an empty entry, so Remove is never called with index -1.
            if (pin.Length > 0)
            {
                pin = pin.Remove(pin.Length - 1);
                UpdateSelections();
            }
        }

         private void Pin0Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 0);
        }

        private void Pin1Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 1);
        }

        private void Pin2Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 2);
        }

        private void Pin3Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 3);
        }

        private void Pin4Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 4);
        }

        private void Pin5Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 5);
        }

        private void Pin6Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 6);
        }

        private void Pin7Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 7);
        }

        private void Pin8Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 8);
        }

        private void Pin9Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick((Button)sender, 9);
        }

        private void OnClick(Button button, int digit)
        {
            // Once four digits are held, further presses are ignored; after an accept this lasts
            // until the control is shown again.
            if (pin.Length < 4)
            {
                // Concatenation appends the digit's text; for example "12" plus 3 gives "123".
                pin += digit;
                UpdateSelections();

                if (pin.Length == 4)
                {
                    CheckPin();
                }
            }
        }

        private void CheckPin()
        {
            // String equality here is ordinal, so leading zeros count: "0123" matches only a
            // stored "0123".
            if (pin == VALID_PIN)
            {
                PinAccepted?.Invoke(this, new System.EventArgs());
            }
            else
            {
                // The entry is cleared and redrawn before PinRejected fires, so handlers see an
                // empty keypad ready for another try.
                pin = "";
                UpdateSelections();
                PinRejected?.Invoke(this, new System.EventArgs());
            }
        }

        private void UpdateSelections()
        {
            // Indicator n is lit when at least n digits are held; with pin "57" the first two show
            // the on image and the last two the off image.
            Selection1.Source = pin.Length >= 1 ? _radioOnImage : _radioOffImage;
            Selection2.Source = pin.Length >= 2 ? _radioOnImage : _radioOffImage;
            Selection3.Source = pin.Length >= 3 ? _radioOnImage : _radioOffImage;
            Selection4.Source = pin.Length >= 4 ? _radioOnImage : _radioOffImage;
        }
        #endregion

    }
}
