/*
 * Reads the dynamic scaling flag, saves it in the profile and notifies the connection of the
 * change.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class DynamicScalingHandler : NotificationHandler<Boolean>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public DynamicScalingHandler() : base(Command.READ_DYNAMIC_SCALING)
        {

        }

        public override Boolean Parse()
        {
            // False for null bytes; otherwise true only if byte 1 equals 1, which needs at least
            // two bytes.
            return this.Bytes != null && this.Bytes[1] == 1;
        }

        public override void Handle(Boolean dynamicScalingEnabled)
        {
            NeuroNodeProfileDao.UpdateDynamicScaling(dynamicScalingEnabled);
            Connection.OnDynamicSettingsEnabledChanged(dynamicScalingEnabled);
        }
    }
}
