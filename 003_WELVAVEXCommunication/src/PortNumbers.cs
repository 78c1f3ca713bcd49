/*
 * Connection kinds and tree levels used by DeviceNode; None marks the DeviceTree root.
 */
namespace WELVAVEX.Communication
{
    public enum ConnectionType
    {
        None = 0,
        Serial = 1,
        Usb = 2,
        Bluetooth = 3,
        WiFi = 4
    }

    public enum NodeType
    {
        None = 0,
        SubIO = 1,
        CASSY = 2
    }
}
