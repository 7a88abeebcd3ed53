/*
 * Decodes the accelerometer switch settings reply, stores all three values in the profile, then
 * tells the connection about the new switching and sensitivity values.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class AccelSwitchSettingsHandler : NotificationHandler<AccelSwitchSettings>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public AccelSwitchSettingsHandler() : base(Command.READ_ACCEL_SWITCH_SETTINGS)
        {

        }

        public override void Handle(AccelSwitchSettings settings)
        {
            NeuroNodeProfileDao.UpdateSwitchSettings(settings.AccelSwitching, settings.SampleRate, settings.Sensitivity);
            // Runs after the profile update; the sample rate is stored but not passed to the
            // connection.
            Connection.OnAccelSettingsChanged(settings.AccelSwitching, settings.Sensitivity);
        }

        /// <summary>
        /// Reads offsets 1, 3 and 5, so at least six bytes are needed; switching is on only when
        /// byte 1 equals 1.
        /// </summary>
        public override AccelSwitchSettings Parse()
        {
            return new AccelSwitchSettings()
            {
                AccelSwitching = this.Bytes[1] == 1,
                SampleRate = this.Bytes[3],
                Sensitivity = this.Bytes[5]
            };
        }
    }
}
