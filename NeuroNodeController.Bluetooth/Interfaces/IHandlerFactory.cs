/*
 * Picks the INotificationHandler for a notification from its bytes, the current read command and
 * the connection itself.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Handlers;

namespace NeuroNodeController.Bluetooth.Interfaces
{
    public interface IHandlerFactory
    {
        public INotificationHandler Get(byte[] bytes, ReadCommand currentReadCommand, INeuroNodeConnection connection);
    }
}
