/*
 * Reads the auto-baseline flag, saves it to the profile and then raises the connection's change
 * notification.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class AutoBaselineHandler : NotificationHandler<bool>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public AutoBaselineHandler() : base(Command.READ_AUTO_BASELINE)
        {

        }

        public override void Handle(bool autoBaselineEnabled)
        {
            NeuroNodeProfileDao.UpdateAutoBaseline(autoBaselineEnabled);
            Connection.OnAutoBaselineChanged(autoBaselineEnabled);
        }

        public override bool Parse()
        {
            // Null bytes give false; otherwise true only when byte 1 is 1, so a one-byte reply
            // throws.
            return this.Bytes != null && this.Bytes[1] == 1;
        }
    }
}
