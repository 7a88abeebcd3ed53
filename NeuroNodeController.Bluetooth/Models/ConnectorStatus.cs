/*
 * Connection steps in declaration order; the values are implicit, with NONE as 0 and CONNECTED as
 * 5.
 */
namespace NeuroNodeController.Bluetooth.Models
{
    public enum ConnectorStatus
    {
        NONE,
        SEARCHING,
        PAIRING,
        PAIRED,
        CONNECTING,
        CONNECTED
    }
}
