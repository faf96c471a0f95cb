/*
 * Finds the COM port name of a USB serial device by asking WMI on the local machine for error-free
 * Plug and Play entities whose caption contains "(COM" and whose DeviceID contains the configured
 * hexadecimal VID and PID. GetComPortInfoAsync runs the synchronous lookup on a thread-pool task
 * and retries it. The vendor and product ids are set once in the constructor and only read
 * afterwards. When nothing matches, the result is a ComPortInfo with null name and description.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using DRATELIO.Devices.Communication.Interfaces;

using DRATELIO.Devices.Communication.Class;

namespace DRATELIO.Devices.Communication.Usb
{
    /// <summary>
    /// Comunicacja z portami COM za pomocą USB.
    /// </summary>
    public class UsbPortProvider : IPortProvider, IDisposable
    {
        #region Fields

        /// <summary>
        /// The vendor identifier
        /// </summary>
        private readonly int m_vendorId;
        /// <summary>
        /// The product identifier
        /// </summary>
        private readonly int m_productId;

        #endregion Fields


        public UsbPortProvider (int vendorId, int productId)
        {
            m_vendorId = vendorId;
            m_productId = productId;
        }

        #region Public Methods Asynchronous

        /// <summary>
        /// Pars COM port asynchronously.
        /// </summary>
        /// <returns></returns>
        public Task<ComPortInfo> GetComPortInfoAsync()
        {
            return Task.Run(() =>
            {
                var result = new ComPortInfo(null, null);
               
                // At most three attempts; if all fail, the last empty result is returned.
                for (var repeat = 0; repeat < 3; repeat++)
                {
                    result = GetComPortInfo();

                    // IsNullOrEmpty also treats the null name of a failed lookup as not found.
                    if (!string.IsNullOrEmpty(result.Name))
                        break;
                }

                return result;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get the COM port of the device with the configured vendor and product identifiers.
        /// </summary>
        /// <returns>
        /// The COM port info, or an empty one when no matching port is found.
        /// </returns>
        private ComPortInfo GetComPortInfo()
        {
            var query = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            var connectionOptions = ProcessConnectionOptions();
            // Builds the scope path as \\<machine>\root\CIMV2 for the local computer.
            var connectionScope = ConnectionScope(Environment.MachineName, connectionOptions, @"\root\CIMV2");

            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(connectionScope, query))
            {

                using var queryResults = searcher.Get();
                foreach (var queryObj in queryResults)
                {
                    // Entities without a Caption property value are skipped below.
                    var caption = (string)((ManagementObject)queryObj)?.GetPropertyValue("Caption");

                    if (caption == null)
                        continue;

                    // Only entities whose caption carries a COM port suffix are serial ports of
                    // interest.
                    if (!caption.Contains("(COM"))
                    {
                        continue;
                    }
                    var deviceId = (string)queryObj.GetPropertyValue("DeviceID");


                    // ToString("X4") gives four uppercase hex digits, e.g. product id 0x6001
                    // becomes "PID_6001", matching how ids appear in DeviceID; Contains is a
                    // case-sensitive ordinal match.
                    if (!deviceId.Contains("PID_" + m_productId.ToString("X4")))
                        continue;

                    if (!deviceId.Contains("VID_" + m_vendorId.ToString("X4")))
                        continue;



                    // Example: caption "USB Serial Port (COM3)" yields "(COM3)" from the last
                    // "(COM", and removing both parentheses leaves "COM3".
                    var name = caption.Substring(caption.LastIndexOf("(COM", System.StringComparison.Ordinal))
                        .Replace("(", string.Empty)
                        .Replace(")", string.Empty);
                    // The first matching entity wins; the full caption becomes the description.
                    return new ComPortInfo(name, caption);
                }
            }
            return new ComPortInfo(null, null);
        }
        private static ConnectionOptions ProcessConnectionOptions()
        {
            return new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.Default,
                EnablePrivileges = true
            };
        }

        private static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope connectScope = new ManagementScope
            {
                Path = new ManagementPath(@"\\" + machineName + path),
                Options = options
            };

            // Connecting here makes connection errors surface before the query runs.
            connectScope.Connect();
            return connectScope;
        }


        #endregion Private Methods

        #region IDisposable Implementation

        /// <summary>
        /// Releases resources held by the provider.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion IDisposable Implementation
    }
}
