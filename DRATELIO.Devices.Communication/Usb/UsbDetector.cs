/*
 * Reports the plugging and unplugging of USB devices through UsbPluggedInOut, passing a descriptor
 * taken from the device id. Start first searches Win32_PnPEntity for entries containing VendorId
 * and raises a plugged-in event if FindDevice succeeds; it then starts a WMI watcher on
 * Win32_USBControllerDevice operations. Each watcher event yields a device id from its Dependent
 * reference, which FindDescriptor parses, and is raised as true on creation or false on deletion.
 * Close detaches and releases the watcher, and failures in Start are swallowed.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;

namespace DRATELIO.Devices.Communication.Usb
{
    public class UsbDetector
    {
        #region Fields

        private ManagementEventWatcher m_managementEventWatcher;

        #endregion // Fields

        #region Delegates

        public delegate void UsbPluggedInOutDelegate(bool pluggedIn, string descriptor);

        #endregion // Delegates 

        #region Events

        public event UsbPluggedInOutDelegate UsbPluggedInOut;

        #endregion // Events

        #region Constants

        /// <summary>
        /// Formatted with X4 as "0403" for the LIKE filter in the startup search; the watcher
        /// events are not filtered by it.
        /// </summary>
        public const int VendorId = 0x403;

        #endregion // Constants

        #region Public methods 

        public void Close()
        {
            if (m_managementEventWatcher == null) return;

            try
            {
                // An InvalidComObjectException from these calls is ignored. The field is not
                // cleared, so a second Close repeats these steps.
                m_managementEventWatcher.EventArrived -= ManagementEventWatcherEventArrived;
                m_managementEventWatcher.Stop();
                m_managementEventWatcher.Dispose();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                // nothing to do
            }
        }

        #endregion // Public methods 

        #region Private methods

        /// <summary>
        /// Captures the vendor hex, the product hex and the rest of the id, and descriptor gets the
        /// third group. Example: USB\VID_0403&amp;PID_1234\AB12 gives AB12.
        /// </summary>
        private static bool FindDescriptor(ref string descriptor, string deviceId)
        {
            var groups = new Regex(@"^USB\\VID_([0-9A-F]{4})&PID_([0-9A-F]{4})\\(.*)$")?.Match(deviceId)?.Groups;
            if (groups != null && 4 <= groups.Count)
            {
                descriptor = groups[3].Value;
                return true;
            }

            return false;
        }

        internal static ManagementObjectCollection GetManagementObjectCollection()
        {
            // For VendorId 0x403 this gives WHERE DeviceID LIKE '%0403%', which matches the hex
            // text anywhere in the id.
            var FilterString = "SELECT * " + "FROM Win32_PnPEntity " + "WHERE DeviceID LIKE '%" +
                               VendorId.ToString("X4") + "%'";

            using var searcher = new ManagementObjectSearcher(FilterString);
            // The collection is returned to the caller, which disposes it.
            return searcher.Get();
        }

        private bool FindDevice(out string descriptor)
        {
            // Stays "0" when no entry is examined, for example when the query returns nothing.
            descriptor = "0";

            try
            {
                using var entries = GetManagementObjectCollection();
                foreach (ManagementBaseObject entry in entries)
                {
                    var deviceId = (string) entry.GetPropertyValue("DeviceID");
                    // Returns on the first entry with a USB VID/PID path; others are skipped.
                    if (FindDescriptor(ref descriptor, deviceId)) return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }


        #endregion // Private methods

        #region Management Event Watcher

        private string GetDependentValue(EventArrivedEventArgs args)
        {
            var targetInstance = (ManagementBaseObject) args.NewEvent["TargetInstance"];
            if (targetInstance?.Properties != null)
            {
                foreach (var property in targetInstance?.Properties)
                {
                    if ("Dependent" != property.Name) continue;

                    var value = property.Value.ToString();
                    if (property.Name == null) continue;

                    // The offset skips the 9 characters of "DeviceID=" plus the opening quote.
                    // Unescape collapses doubled backslashes and TrimEnd drops the closing quote,
                    // leaving a plain device id.
                    var index = value.IndexOf("DeviceID=", StringComparison.Ordinal);
                    if (0 <= index) return Regex.Unescape(value.Substring(index + 10)).TrimEnd('"');
                }
            }

            return null;
        }

        /// <summary>
        ///     Managements the event watcher event arrived.
        /// </summary>
        private void ManagementEventWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            // With no subscriber the event is not parsed at all.
            if (UsbPluggedInOut == null) return;

            string descriptor = null;
            var result = FindDescriptor(ref descriptor, GetDependentValue(e));

            // Modification events and any other event class raise nothing.
            switch (e.NewEvent.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    if (result)
                        UsbPluggedInOut.Invoke(true, descriptor);
                    break;
                case "__InstanceDeletionEvent":
                    if (result)
                        UsbPluggedInOut.Invoke(false, descriptor);
                    break;
            }
        }

        #endregion // Management Event Watcher

        #region Management Event Watcher

        private ManagementEventWatcher CreateManagementEventWatcher()
        {
            var scope = new ManagementScope(@"root\CIMV2") {Options = {EnablePrivileges = true}};
            var query = new WqlEventQuery
            {
                EventClassName = "__InstanceOperationEvent",
                WithinInterval = new TimeSpan(0, 0, 1),
                Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'"
            };

            return new ManagementEventWatcher(scope, query);
        }

        #endregion // Management Event Watcher

        #region Interface Implementations 

        public void Start()
        {
            // Reports a device already present before watching begins, so a subscriber must be
            // attached before Start is called.
            if (FindDevice(out var descriptor)) UsbPluggedInOut?.Invoke(true, descriptor);

            try
            {
                // Each call creates a new watcher and stores it in the field, replacing any
                // earlier one; Close later releases whichever watcher is stored.
                m_managementEventWatcher = CreateManagementEventWatcher();
                m_managementEventWatcher.EventArrived += ManagementEventWatcherEventArrived;
                m_managementEventWatcher.Start();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion // Interface Implementations 
    }
}
