using System;
using System.IO;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// Finds a device of one family on its serial port and keeps a device log in the log folder.
    /// When the program's settings name this family under <see cref="SimulatedDeviceSetting" />,
    /// the simulated device (stubs/SimulatedDevice) is handed out instead, keeping its memory in
    /// SimulatedDevice.&lt;family&gt;.xml in the log folder.
    /// </summary>
    public abstract class DeviceFactoryBase : IDeviceFactory
    {
        public const string SimulatedDeviceSetting = "SimulatedDevice";

        private const string SimulatedDeviceType = "SimulatedDevice.Device, SimulatedDevice";

        private const long MaxLogLength = 1024 * 1024;

        private readonly IFileAccess fileAccess;
        private readonly string logFolder;

        protected DeviceFactoryBase(DeviceFamily family, IFileAccess fileAccess, string logFolder)
        {
            Family = family;
            this.fileAccess = fileAccess;
            this.logFolder = logFolder;
        }

        protected DeviceFamily Family { get; }

        public async Task<IDevice> FindDeviceAsync()
        {
            if (ApplicationSettings.Load()[SimulatedDeviceSetting] as string == Family.ToString())
            {
                string stateFile = Path.Combine(logFolder, $"SimulatedDevice.{Family}.xml");
                Log($"Simulated device attached, memory in {stateFile}");
                return (IDevice)Activator.CreateInstance(Type.GetType(SimulatedDeviceType, true), Family, stateFile);
            }

            string port;
            try
            {
                port = await FindPortAsync();
            }
            catch (Exception ex)
            {
                Log($"Searching for a device failed: {ex.Message}");
                return null;
            }

            if (string.IsNullOrEmpty(port))
            {
                return null;
            }

            // The device's wire protocol is not part of this program, so a device that is found
            // cannot be talked to.
            string message = $"A {Family} device was found on {port}, but this build holds no protocol to talk to it.";
            Log(message);
            throw new DeviceOperationFailedException(message);
        }

        /// <summary>
        /// The serial port of an attached device, or null when none is attached.
        /// </summary>
        protected abstract Task<string> FindPortAsync();

        /// <summary>
        /// Appends a line to the family's device log. A log over 1 MB is kept as the .old log and
        /// a new one started.
        /// </summary>
        protected void Log(string message)
        {
            string path = Path.Combine(logFolder, $"{Family}.log");
            try
            {
                Directory.CreateDirectory(logFolder);
                if (System.IO.File.Exists(path) && new FileInfo(path).Length > MaxLogLength)
                {
                    if (System.IO.File.Exists(path + ".old"))
                    {
                        fileAccess.Delete(path + ".old");
                    }

                    fileAccess.Move(path, path + ".old");
                }

                System.IO.File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // A log that cannot be written does not stop the device.
            }
        }
    }
}
