namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using Seldavex.Lordevan.Enumerations;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A control which provides a group of lines of text describing a device.
    /// </summary>
    internal class DeviceInfo : Control
    {
        /// <summary>
        /// The device name property.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(DeviceInfo), new PropertyMetadata(null));

        /// <summary>
        /// The serial number property.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty =
            DependencyProperty.Register("SerialNumber", typeof(string), typeof(DeviceInfo), new PropertyMetadata(null));

        /// <summary>
        /// The firmware version property.
        /// </summary>
        public static readonly DependencyProperty FirmwareVersionProperty =
            DependencyProperty.Register("FirmwareVersion", typeof(string), typeof(DeviceInfo), new PropertyMetadata(null));

        /// <summary>
        /// The device family property.
        /// </summary>
        public static readonly DependencyProperty DeviceFamilyProperty =
            DependencyProperty.Register("DeviceFamily", typeof(DeviceFamily), typeof(DeviceInfo), new PropertyMetadata(DeviceFamily.Unknown, OnDeviceFamilyChanged));

        /// <summary>
        /// The show serial number property.
        /// </summary>
        public static readonly DependencyProperty ShowSerialNumberProperty =
            DependencyProperty.Register("ShowSerialNumber", typeof(bool), typeof(DeviceInfo), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return (string)GetValue(DeviceNameProperty);
            }
            set
            {
                SetValue(DeviceNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the device serial number.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return (string)GetValue(SerialNumberProperty);
            }
            set
            {
                SetValue(SerialNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the device firmware version.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return (string)GetValue(FirmwareVersionProperty);
            }
            set
            {
                SetValue(FirmwareVersionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the device family.
        /// </summary>
        public DeviceFamily DeviceFamily
        {
            get
            {
                // The cast is always valid: the property is typed DeviceFamily and defaults to
                // DeviceFamily.Unknown.
                return (DeviceFamily)GetValue(DeviceFamilyProperty);
            }
            set
            {
                SetValue(DeviceFamilyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an indicator that the serial number of the device should be shown.
        /// </summary>
        public bool ShowSerialNumber
        {
            get
            {
                return (bool)GetValue(ShowSerialNumberProperty);
            }
            set
            {
                SetValue(ShowSerialNumberProperty, value);
            }
        }

        /// <summary>
        /// Handle Device family change.
        /// </summary>
        /// <param name="sender">Dependency Object.</param>
        /// <param name="args">Dependency Property change event arguments.</param>
        private static void OnDeviceFamilyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback is registered only on DeviceInfo, so this null check only guards
            // against unexpected callers.
            var deviceInfo = sender as DeviceInfo;

            if (deviceInfo == null
                || !(args.NewValue is DeviceFamily))
            {
                return;
            }

            // Inside the callback the new family is already the effective value, so reading the
            // property equals args.NewValue. Example: Generic gives false, while Unknown or any
            // other family gives true. The callback does not run for the initial default, so
            // ShowSerialNumber stays at its own default of true until a family is set. A local
            // value set here overwrites any earlier value and may replace a one-way binding.
            deviceInfo.ShowSerialNumber = deviceInfo.DeviceFamily != DeviceFamily.Generic;
        }
    }
}
