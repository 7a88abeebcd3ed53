/*
 * Reads the mode as text, stores it in the profile and notifies the connection of the new mode.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class ModeHandler : NotificationHandler<string>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public ModeHandler() : base(Command.READ_MODE)
        {

        }

        public override void Handle(string value)
        {
            this.NeuroNodeProfileDao.UpdateMode(value);
            Connection.OnModeChanged(value);
        }

        public override string Parse()
        {
            // Carriage returns are stripped before the value is stored and reported.
            return this.Bytes.ToAscii().Replace("\r", "");
        }
    }
}
