/*
 * Turns the serial number reply into ASCII text and passes it to the connection without storing it
 * in any DAO.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class SerialNumberHandler : NotificationHandler<string>, INotificationHandler
    {
        public SerialNumberHandler() : base(Command.READ_SERIAL_NUMBER)
        {

        }

        public override void Handle(string serialNumber)
        {
            Connection.OnSerialNumberChanged(serialNumber);
        }

        public override string Parse()
        {
            // Carriage returns are not removed here.
            return this.Bytes.ToAscii();
        }
    }
}
