/*
 * Direction of a USB change: none, device added or device removed.
 */
namespace DRATELIO.Devices.Communication.Enums
{
    public enum PlugEnum
    {
        None = 0,
        Plugin = 1,
        Plugout = 2
    }

}
