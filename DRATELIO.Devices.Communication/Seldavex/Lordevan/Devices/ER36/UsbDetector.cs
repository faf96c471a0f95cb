/*
 * Watches for USB devices of given vendors and reports them through the Plugged event. The
 * constructor builds per-vendor WMI searchers and at once starts a watcher on
 * Win32_USBControllerDevice operations. The device id of each event becomes a UsbDeviceInfo and is
 * reported as Plugin or Plugout. Detect reports devices already present, filtered by product ID,
 * so callers subscribe to Plugged before calling it. Dispose stops and releases the watcher and
 * the searchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DRATELIO.Devices.Communication.Class;
using DRATELIO.Devices.Communication.Enums;

namespace Seldavex.Lordevan.Devices.ER36
{
    public class UsbDetector : IDisposable
    {
        #region Fields

        private ManagementEventWatcher m_managementEventWatcher;
        /// <summary>
        /// Lazy sequence from ToUsbDeviceSearchers; each enumeration creates new searcher objects.
        /// </summary>
        private IEnumerable<ManagementObjectSearcher> m_usbDeviceSearchers;
        private readonly IEnumerable<int> m_vendorIds;

        #endregion // Fields

        #region Constructor

        public UsbDetector(IEnumerable<int> vendorIDs)
        {
            m_vendorIds = vendorIDs;
            m_usbDeviceSearchers = vendorIDs?.ToUsbDeviceSearchers();
            // The watcher starts before any handler can be added to Plugged, and events arriving
            // earlier are dropped by the null check in the handler.
            m_managementEventWatcher = CreateManagementEventWatcher();
            m_managementEventWatcher.EventArrived += OnManagementEventWatcherEventArrived;
            m_managementEventWatcher?.Start();
        }

        #endregion // Constructor

        #region Events

        public event PluggedEventHandler Plugged;
        public delegate void PluggedEventHandler(PlugEnum direction, UsbDeviceInfo usbDeviceInfo);

        #endregion // Events

        #region Public methods / Properties

        /// <summary>
        /// Runs every vendor query on each read. Entries without a DeviceID, or whose DeviceID does
        /// not convert, are left out.
        /// </summary>
        public IEnumerable<UsbDeviceInfo> PluggedDevices =>
            m_usbDeviceSearchers.SelectMany(p => p.Get().Cast<ManagementBaseObject>()
                .Select(d => d.GetPropertyValue("DeviceID")?.ToString().ToUsbDeviceInfo()).Where(d => d != null));

        #endregion // Public methods / Properties

        #region Private methods

        private void OnManagementEventWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            if (Plugged == null) return;
            var usbDeviceInfo = e.ToPluggedUsbDeviceInfo();
            if (usbDeviceInfo == null) return;
            // Creation is reported as Plugin and deletion as Plugout, each only when the device
            // passes the vendor check; a modification is ignored.
            switch (e.NewEvent.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    if (usbDeviceInfo.IsValidUsbDevice(m_vendorIds))
                        Plugged?.Invoke(PlugEnum.Plugin, usbDeviceInfo);
                    break;
                case "__InstanceDeletionEvent":
                    if (usbDeviceInfo.IsValidUsbDevice(m_vendorIds))
                        Plugged?.Invoke(PlugEnum.Plugout, usbDeviceInfo);
                    break;
                case "__InstanceModificationEvent":
                    break;
                default:
                    throw new NotImplementedException("ClassName from ManagementEventWatcher not found");
            }
        }

        public void Detect(IEnumerable<int> productIds)
        {
            // Raises Plugin once for each present device whose ProductId is in the list; an empty
            // list raises nothing.
            PluggedDevices.Where(d => productIds.Any(p => p == d.ProductId))
                .ForEach(d => Plugged?.Invoke(PlugEnum.Plugin, d));
        }

        #endregion // Private methods

        #region Private methods for WMI USB management

        private ManagementEventWatcher CreateManagementEventWatcher()
        {
            // WithinInterval makes WMI poll for changes every second, and EnablePrivileges is set
            // on the scope before it connects.
            var scope = new ManagementScope(@"root\CIMV2") {Options = {EnablePrivileges = true}};
            var query = new WqlEventQuery
            {
                EventClassName = "__InstanceOperationEvent",
                WithinInterval = new TimeSpan(0, 0, 1),
                Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'"
            };
            return new ManagementEventWatcher(scope, query);
        }

        #endregion // Private methods for WMI USB management

        #region Dispose

        public void Dispose()
        {
            // Stopping before unhooking and disposing ends event delivery first. Setting the field
            // to null makes a second call skip this block.
            if (m_managementEventWatcher != null)
            {
                m_managementEventWatcher.Stop();
                m_managementEventWatcher.EventArrived -= OnManagementEventWatcherEventArrived;
                m_managementEventWatcher.Dispose();
                m_managementEventWatcher = null;
            }

            m_usbDeviceSearchers.ForEach(u => { u?.Dispose(); });
            m_usbDeviceSearchers = null;
        }

        #endregion // Dispose
    }
}
