// Stand-in for Windows.Foundation (Windows Runtime): the typed event handler used by the Bluetooth LE and device enumeration events.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
