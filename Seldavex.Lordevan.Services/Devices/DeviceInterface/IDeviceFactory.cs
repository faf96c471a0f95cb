using System.Threading.Tasks;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// Finds the attached devices of one family and hands out a connection to them.
    /// </summary>
    public interface IDeviceFactory
    {
        /// <summary>
        /// Looks once for an attached device; completes with null when there is none.
        /// </summary>
        Task<IDevice> FindDeviceAsync();
    }
}
