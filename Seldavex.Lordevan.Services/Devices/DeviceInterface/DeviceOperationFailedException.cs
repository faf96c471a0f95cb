using System;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// The device did not carry out what it was asked, for example because the connection was lost
    /// or the program cannot talk to it.
    /// </summary>
    public class DeviceOperationFailedException : Exception
    {
        public DeviceOperationFailedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
