/*
 * A button that adds one boolean dependency property, IsActive, defaulting to false, for a style
 * or binding to set and read; the class itself never changes the value.
 */
namespace Seldavex.Lordevan.Modules.DeviceCommunication.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    internal class MergeSourceField : Button
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(MergeSourceField), new PropertyMetadata(false));

        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }
    }
}
