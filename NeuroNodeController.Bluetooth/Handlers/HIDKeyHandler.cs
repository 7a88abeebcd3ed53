/*
 * Reads the HID key reply as text and stores it unchanged in the profile.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class HIDKeyHandler : NotificationHandler<string>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public HIDKeyHandler() : base(Command.READ_HID_KEY)
        {

        }

        public override void Handle(string hidKey)
        {
            NeuroNodeProfileDao.UpdateHIDKey(hidKey);
        }

        public override string Parse()
        {
            // No trimming or carriage-return removal is applied to the ASCII text.
            return this.Bytes.ToAscii();
        }
    }
}
