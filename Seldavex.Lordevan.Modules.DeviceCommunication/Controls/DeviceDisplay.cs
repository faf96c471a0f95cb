namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Control's view for display of a device button and device pop up.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Control" />
    [TemplatePart(Name = "PART_OutsideGrid", Type = typeof(FrameworkElement))]
    internal class DeviceDisplay : Control
    {
        /// <summary>
        /// Checks to see if the device is currently expanded.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(
                false,
                IsExpandedOnChanged));

        /// <summary>
        /// Holds provided custom content data for the bottom row
        /// </summary>
        public static readonly DependencyProperty BottomRowContentProperty = DependencyProperty.Register(
            "BottomRowContent",
            typeof(object),
            typeof(DeviceDisplay),
            new PropertyMetadata(null));

        /// <summary>
        /// The AcceptsConfiguration dependency property.
        /// </summary>
        public static readonly DependencyProperty AcceptsConfigurationProperty = DependencyProperty.Register("AcceptsConfiguration", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// The ConfigurationNotSupported dependency property.
        /// </summary>
        public static readonly DependencyProperty ConfigurationNotSupportedProperty = DependencyProperty.Register("ConfigurationNotSupported", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// The IsError dependency property.
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// Holds provided custom content data for the top contents.
        /// </summary>
        public static readonly DependencyProperty TopRowContentProperty =
            DependencyProperty.Register("TopRowContent", typeof(object), typeof(DeviceDisplay), new PropertyMetadata(null));

        /// <summary>
        /// Content that is revealed by expanding the device.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content",
            typeof(object),
            typeof(DeviceDisplay),
            new PropertyMetadata(null));

        /// <summary>
        /// Provided dependency property as a backing store to IsConnected property.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty = DependencyProperty.Register(
            "IsConnected",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(false));

        /// <summary>
        /// Provided dependency property as a backing store to IsBouncing property.
        /// </summary>
        public static readonly DependencyProperty IsBouncingProperty = DependencyProperty.Register(
            "IsBouncing",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(false));

        /// <summary>
        /// Provided dependency property as a backing store to IsBusy property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(false));

        /// <summary>
        /// The has new test data property.
        /// </summary>
        public static readonly DependencyProperty HasNewTestDataProperty = DependencyProperty.Register(
            "HasNewTestData",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(false));

        /// <summary>
        /// Provided dependency property as a backing store to AcceptPatients property.
        /// </summary>
        public static readonly DependencyProperty AcceptsPatientsProperty = DependencyProperty.Register(
            "AcceptsPatients",
            typeof(bool),
            typeof(DeviceDisplay),
            new PropertyMetadata(false));

        /// <summary>
        /// Used to execute a device button click.
        /// </summary>
        public static readonly DependencyProperty DeviceClickedCommandProperty = DependencyProperty.Register("DeviceClickedCommand", typeof(ICommand), typeof(DeviceDisplay), new PropertyMetadata(null));

        /// <summary>
        /// The closes on an outside click property.
        /// </summary>
        public static readonly DependencyProperty ClosesOnOutsideClickProperty = DependencyProperty.Register("ClosesOnOutsideClick", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// The is locked property.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// The DeviceIconToolTip Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DeviceIconToolTipProperty =
            DependencyProperty.Register("DeviceIconToolTip", typeof(string), typeof(DeviceDisplay), new PropertyMetadata(null));

        /// <summary>
        /// The is soft disconnected property.
        /// </summary>
        public static readonly DependencyProperty IsSoftDisconnectedProperty = DependencyProperty.Register("IsSoftDisconnected", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));
        
        /// <summary>
        /// The is update available property.
        /// </summary>
        public static readonly DependencyProperty IsUpdateAvailableProperty = DependencyProperty.Register("IsUpdateAvailable", typeof(bool), typeof(DeviceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// Static constructor override for class DeviceDisplay.
        /// </summary>
        static DeviceDisplay()
        {
            // Without this, the theme style for Control would be used and the PART_OutsideGrid
            // template would never load. With it, WPF looks for a style keyed by the DeviceDisplay
            // type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceDisplay), new FrameworkPropertyMetadata(typeof(DeviceDisplay)));
        }

        /// <summary>
        /// Gets or sets the content that will show in the bottom row of data if not empty.
        /// </summary>
        public object BottomRowContent
        {
            get
            {
                return base.GetValue(BottomRowContentProperty);
            }

            set
            {
                SetValue(BottomRowContentProperty, value);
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
        /// Gets or sets a value indicating whether Error.  This is a Dependency Property.
        /// </summary>
        public bool IsError
        {
            get
            {
                return (bool)GetValue(IsErrorProperty);
            }

            set
            {
                SetValue(IsErrorProperty, value);
            }
        }

        public string DeviceIconToolTip
        {
            get
            {
                return (string)GetValue(DeviceIconToolTipProperty);
            }

            set
            {
                SetValue(DeviceIconToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is locked open.
        /// </summary>
        public bool IsLocked
        {
            // Set to true by a press on PART_OutsideGrid while ClosesOnOutsideClick is false. It
            // is reset whenever IsExpanded changes to false, and by a press in
            // close-on-outside-click mode.
            get
            {
                return (bool)GetValue(IsLockedProperty);
            }

            set
            {
                SetValue(IsLockedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it closes when an outside of the device is clicked (even if it is locked open).
        /// </summary>
        public bool ClosesOnOutsideClick
        {
            // When true, any mouse press on PART_OutsideGrid collapses and unlocks the display,
            // even if IsLocked is true.
            get
            {
                return (bool)GetValue(ClosesOnOutsideClickProperty);
            }

            set
            {
                SetValue(ClosesOnOutsideClickProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command to be executed when the device button is clicked.
        /// </summary>
        public ICommand DeviceClickedCommand
        {
            // Nothing in this class executes the command; the control template has to bind it to
            // the button.
            get
            {
                return (ICommand)GetValue(DeviceClickedCommandProperty);
            }

            set
            {
                SetValue(DeviceClickedCommandProperty, value);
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
        /// Gets or sets an indicator that the device is currently connected.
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
        /// Gets or sets the content to be shown when the control is expanded.
        /// </summary>
        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }

            set
            {
                SetValue(ContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the content to be shown in the top row of data if not empty.
        /// </summary>
        public object TopRowContent
        {
            get
            {
                return GetValue(TopRowContentProperty);
            }

            set
            {
                SetValue(TopRowContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device is currently expanded.
        /// </summary>
        public bool IsExpanded
        {
            // Changing this to false runs IsExpandedOnChanged, which clears IsLocked.
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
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

        /// <summary>
        /// Callback for when the IsExpanded property is changed, keeps locked property correct.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">The dependency property changed event arguments.</param>
        private static void IsExpandedOnChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only a collapse matters here. Expanding leaves IsLocked as it is, and collapsing
            // always releases the lock so it does not carry over to the next expansion.
            if ((bool) dependencyPropertyChangedEventArgs.NewValue)
            {
                return;
            }

            // The callback is registered only on DeviceDisplay's IsExpandedProperty, so the sender
            // is always a DeviceDisplay or a subclass of it.
            var deviceDisplay = (DeviceDisplay)dependencyObject;
            // IsLocked has no change callback of its own, so setting it here cannot start a chain
            // of callbacks.
            deviceDisplay.IsLocked = false;
        }

        /// <summary>
        /// Helper method for setting up the PART_OutsideGrid element
        /// </summary>
        public override void OnApplyTemplate()
        {
            // This name must match the TemplatePart attribute on the class and the x:Name in the
            // control template.
            string partOutsideGrid = "PART_OutsideGrid";
            var grid = GetTemplateChild(partOutsideGrid) as FrameworkElement;

            // A template without this part is accepted. Outside-click handling is then simply
            // absent, and IsExpanded and IsLocked change only through bindings or code.
            if (grid == null)
            {
                return;
            }

            // PreviewMouseDown tunnels, so this handler runs before child elements see the press.
            // It runs even if a child later marks MouseDown handled. Any mouse button triggers it.
            grid.PreviewMouseDown += (sender, args) =>
            {
                if (ClosesOnOutsideClick)
                {
                    // The change callback only fires if IsExpanded was true. Example: when
                    // IsExpanded is already false, no callback runs, and only the next line clears
                    // a lock set earlier.
                    IsExpanded = false; 
                    IsLocked = false;
                }
                else
                {
                    // When outside clicks do not close the display, any press on the part locks it
                    // open. Only a collapse, or switching to close-on-outside-click mode followed
                    // by a press, clears the lock.
                    IsLocked = true;
                }
            };
        }
    }
}
