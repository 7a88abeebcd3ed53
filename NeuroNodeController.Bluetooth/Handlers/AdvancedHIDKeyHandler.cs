/*
 * Turns the advanced HID key reply into text and saves it in the profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class AdvancedHIDKeyHandler : NotificationHandler<string>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public AdvancedHIDKeyHandler() : base(Command.READ_HID_KEY_ADVANCED)
        {

        }

        public override void Handle(string hidKey)
        {
            NeuroNodeProfileDao.UpdateAdvancedHIDKey(hidKey);
        }

        public override string Parse()
        {
            // The whole byte array becomes ASCII with no carriage-return stripping, unlike the
            // firmware and mode handlers.
            return this.Bytes.ToAscii();
        }
    }
}
