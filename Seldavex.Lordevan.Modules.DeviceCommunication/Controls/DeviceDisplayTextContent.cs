namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A control which provides a two line UI element supposed to be used inside a DeviceDisplay as <b>TopRowContent</b> or <b>BottomRowContent</b>.
    /// </summary>
    internal class DeviceDisplayTextContent : Control
    {
        /// <summary>
        /// The header property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(DeviceDisplayTextContent), new PropertyMetadata(null));

        /// <summary>
        /// The body property.
        /// </summary>
        public static readonly DependencyProperty BodyProperty =
            DependencyProperty.Register("Body", typeof(string), typeof(DeviceDisplayTextContent), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the body text.
        /// </summary>
        public string Body
        {
            // Unlike DeviceButton and DeviceDisplay, this class does not override DefaultStyleKey.
            // Its template must come from a style applied to it in resources.
            get
            {
                // Returns null when unset; the cast to string does not throw on null.
                return (string)GetValue(BodyProperty);
            }

            set
            {
                SetValue(BodyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }

            set
            {
                SetValue(HeaderProperty, value);
            }
        }
    }
}
