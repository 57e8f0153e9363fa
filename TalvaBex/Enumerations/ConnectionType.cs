/*
 * Connection kinds Usb, Tcp and Bluetooth, numbered 0 to 2 in declaration order.
 */
namespace TalvaBex.Enumerations
{
    public enum ConnectionType
    {
        Usb,
        Tcp,
        Bluetooth
    }
}
