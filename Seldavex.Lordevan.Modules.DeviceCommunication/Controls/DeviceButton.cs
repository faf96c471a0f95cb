namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A button which represents a device inside a <see cref="DeviceDisplay" /> and shows its state.
    /// </summary>
    internal class DeviceButton : Button
    {
        /// <summary>
        /// The is connected property.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty;

        /// <summary>
        /// The is bouncing property.
        /// </summary>
        public static readonly DependencyProperty IsBouncingProperty;

        /// <summary>
        /// The is busy property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty;

        /// <summary>
        /// The has new test data property.
        /// </summary>
        public static readonly DependencyProperty HasNewTestDataProperty;

        /// <summary>
        /// The accepts patients property.
        /// </summary>
        public static readonly DependencyProperty AcceptsPatientsProperty;

        /// <summary>
        /// The chassis brush property.
        /// </summary>
        public static readonly DependencyProperty ChassisBrushProperty;

        /// <summary>
        /// The accepts configuration property.
        /// </summary>
        public static readonly DependencyProperty AcceptsConfigurationProperty;

        /// <summary>
        /// The ConfigurationNotSupported dependency property.
        /// </summary>
        public static readonly DependencyProperty ConfigurationNotSupportedProperty;

        /// <summary>
        /// The IsError dependency property.
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty;

        /// <summary>
        /// The DeviceButtonToolTip Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DeviceButtonToolTipProperty;

        /// <summary>
        /// The is soft disconnected property.
        /// </summary>
        public static readonly DependencyProperty IsSoftDisconnectedProperty;
        
        /// <summary>
        /// The is update available property.
        /// </summary>
        public static readonly DependencyProperty IsUpdateAvailableProperty;

        /// <summary>
        /// Static constructor override class DeviceButton.
        /// </summary>
        static DeviceButton()
        {
            // Every flag defaults to false, so an unbound button shows as disconnected, idle,
            // error-free and with no update or new data. Each registered name must match its CLR
            // wrapper for XAML and bindings to resolve it.
            IsConnectedProperty = DependencyProperty.Register("IsConnected", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            IsBouncingProperty = DependencyProperty.Register("IsBouncing", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            HasNewTestDataProperty = DependencyProperty.Register("HasNewTestData", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            AcceptsPatientsProperty = DependencyProperty.Register("AcceptsPatients", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            // The default brush is null, so the chassis has no fill until a brush is bound or set.
            ChassisBrushProperty = DependencyProperty.Register("ChassisBrush", typeof(Brush), typeof(DeviceButton), new PropertyMetadata(null));
            AcceptsConfigurationProperty = DependencyProperty.Register("AcceptsConfiguration", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            // This flag and AcceptsConfiguration are stored independently. Nothing here keeps them
            // opposite, so both may be true or both false at once.
            ConfigurationNotSupportedProperty = DependencyProperty.Register("ConfigurationNotSupported", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            DeviceButtonToolTipProperty = DependencyProperty.Register("DeviceButtonToolTip", typeof(string), typeof(DeviceButton), new PropertyMetadata(null));
            // This flag is stored separately from IsConnected. Both can be true together and
            // nothing here reconciles them.
            IsSoftDisconnectedProperty = DependencyProperty.Register("IsSoftDisconnected", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));
            IsUpdateAvailableProperty = DependencyProperty.Register("IsUpdateAvailable", typeof(bool), typeof(DeviceButton), new PropertyMetadata(false));

            // Without this override the control keeps the plain Button style, which has no
            // template for the state properties above. With it, WPF looks for a style keyed by the
            // DeviceButton type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceButton), new FrameworkPropertyMetadata(typeof(DeviceButton)));
        }

        /// <summary>
        /// This is a separate string property from FrameworkElement.ToolTip, and it is null by
        /// default. Setting it has no effect on ToolTip unless the template shows it.
        /// </summary>
        public string DeviceButtonToolTip
        {
            get
            {
                return (string)GetValue(DeviceButtonToolTipProperty);
            }

            // Bindings and XAML call SetValue on the dependency property directly and skip this
            // setter. Logic added here would not run for bound values, so use property metadata
            // callbacks instead.
            set
            {
                SetValue(DeviceButtonToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Error.  This is a Dependency Property.
        /// </summary>
        public bool IsError
        {
            get
            {
                // The unboxing cast cannot meet null, because the property is typed bool with a
                // non-null default.
                return (bool)GetValue(IsErrorProperty);
            }

            set
            {
                SetValue(IsErrorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether configuration is supported by this device.
        /// </summary>
        public bool AcceptsConfiguration
        {
            get { return (bool)GetValue(AcceptsConfigurationProperty); }
            set { SetValue(AcceptsConfigurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether configuration is not supported by this device.
        /// </summary>
        public bool ConfigurationNotSupported
        {
            get { return (bool)GetValue(ConfigurationNotSupportedProperty); }
            set { SetValue(ConfigurationNotSupportedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fill color of the device chassis.
        /// </summary>
        public Brush ChassisBrush
        {
            get
            {
                return (Brush)GetValue(ChassisBrushProperty);
            }
            set
            {
                SetValue(ChassisBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an indicator that the device accepts patient records.
        /// </summary>
        public bool AcceptsPatients
        {
            get
            {
                return (bool)GetValue(AcceptsPatientsProperty);
            }

            set
            {
                SetValue(AcceptsPatientsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an indicator that the device has test data that
        /// has not been retrieved by the application.
        /// </summary>
        public bool HasNewTestData
        {
            get
            {
                return (bool)GetValue(HasNewTestDataProperty);
            }

            set
            {
                SetValue(HasNewTestDataProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an indicator that the device is busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }

            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an indicator that the device is bouncing.
        /// </summary>
        public bool IsBouncing
        {
            get
            {
                return (bool)GetValue(IsBouncingProperty);
            }

            set
            {
                SetValue(IsBouncingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device is currently connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (bool)GetValue(IsConnectedProperty);
            }

            set
            {
                SetValue(IsConnectedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets value if the device is soft disconnected from the instance.
        /// </summary>
        public bool IsSoftDisconnected
        {
            get
            {
                return (bool)GetValue(IsSoftDisconnectedProperty);
            }

            set
            {
                SetValue(IsSoftDisconnectedProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets if an update is available for the device
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                return (bool)GetValue(IsUpdateAvailableProperty);
            }

            set
            {
                SetValue(IsUpdateAvailableProperty, value);
            }
        }
    }
}
