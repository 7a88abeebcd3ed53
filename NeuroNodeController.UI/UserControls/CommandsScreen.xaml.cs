/*
 * Sends the text typed into Command to the device as a write command and gathers the device's
 * notifications into an in-memory log that the user views on demand. Notifications are received
 * only while the control is visible: showing it subscribes to the connection, and hiding it
 * unsubscribes and asks the service to read settings. The connection must be assigned before the
 * control first becomes visible, since the visibility handler uses it without a null check. The
 * log keeps growing until Clear is clicked; Refresh shows only its tail.
 */
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeuroNodeController.UI.UserControls
{
    public partial class CommandsScreen : UserControl
    {
        /// <summary>
        /// Name passed to every WriteCommand built here.
        /// </summary>
        private const string COMMAND_NAME = "Diagnostics Command";
        /// <summary>
        /// Largest number of characters Refresh copies into Responses.
        /// </summary>
        private const int MAX_MESSAGE_LENGTH = 10000;

        private INeuroNodeConnection connection;

        public INeuroNodeService NeuroNodeService { get; set; }

        public INeuroNodeConnection Connection { set => connection = value; }

        private IList<string> log = new List<string>();

        public CommandsScreen()
        {
            InitializeComponent();
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                connection.NotificationReceived += OnNotificationReceived;
            }
            else
            {
                // Settings are read when the screen is hidden, before the notification handler is
                // removed.
                NeuroNodeService.ReadSettings();

                connection.NotificationReceived -= OnNotificationReceived;
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            connection.Send(BuildCommand());
        }

        private Command BuildCommand()
        {
            return new WriteCommand(COMMAND_NAME, BuildBytes());
        }

        private byte[] BuildBytes()
        {
            // The text is upper-cased and a carriage return is appended, so "status" is sent as
            // the bytes of "STATUS\r".
            return StringUtils.ToBytes(Command.Text.ToUpper() + "\r");
        }

        private void OnNotificationReceived(object sender, NotificationReceivedEventArgs args)
        {
            string hex = ByteUtils.ToHex(args.Bytes);

            // Notifications that give no hex string, or whose hex begins with "8080", are dropped
            // without logging.
            if (hex == null || hex.StartsWith("8080"))
            {
                return;
            }

            // Twelve hex characters means a six-byte payload, which is logged as hex rather than
            // text.
            if (hex.Length == 12)
            {
                log.Add(hex);
            }
            else
            {
                // Other payloads are logged as their printable ASCII characters, and skipped when
                // nothing printable remains.
                string ascii = StringUtils.Printable(ByteUtils.ToAscii(args.Bytes));
                if (ascii.Length > 0)
                {
                    log.Add(ascii);
                }
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            string all = string.Join(Environment.NewLine, log);
            // Keeps only the last MAX_MESSAGE_LENGTH characters: a 12000-character log shows from
            // index 2000, while a 500-character log gives Max(0, -9500) = 0 and is shown whole.
            Responses.Text = all.Substring(Math.Max(0, all.Length - MAX_MESSAGE_LENGTH));
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            log.Clear();
            Responses.Text = "";
        }
    }
}
