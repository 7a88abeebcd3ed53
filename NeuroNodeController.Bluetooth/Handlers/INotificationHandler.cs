/*
 * Lets a caller set a notification's Bytes, run Handle, and query HandlesReadCommand.
 */
using NeuroNodeController.Bluetooth.Commands;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public interface INotificationHandler
    {
        byte[] Bytes { get; set; }
        void Handle();
        bool HandlesReadCommand();
    }
}
