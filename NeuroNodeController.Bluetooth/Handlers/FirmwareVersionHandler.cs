/*
 * Reads the firmware version text, saves it to the device info and notifies the connection.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class FirmwareVersionHandler : NotificationHandler<string>, INotificationHandler
    {
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }

        public FirmwareVersionHandler() : base(Command.READ_FIRMWARE_VERSION)
        {

        }

        public override void Handle(string value)
        {
            this.NeuroNodeInfoDao.UpdateFirmwareVersion(value);
            Connection.OnFirmwareVersionChanged(value);
        }

        public override string Parse()
        {
            // Carriage returns are removed so the stored and reported version holds only the text.
            return this.Bytes.ToAscii().Replace("\r", "");
        }
    }
}
