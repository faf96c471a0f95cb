/*
 * User control exposing a bindable TestWrapper dependency property, so markup can hand it the test
 * object to display.
 */
using System.Windows.Controls;
using System.Windows;
using Seldavex.Lordevan.Services.TestsParsing;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    /// <summary>
    /// Interaction logic for TestPreview.xaml
    /// </summary>
    internal partial class TestPreview: UserControl
    {
        public TestPreview()
        {

            InitializeComponent();

        }
        /// <summary>
        /// The registered name matches the property below so XAML and bindings can resolve it. Its
        /// default value is null.
        /// </summary>
        public static readonly DependencyProperty TestWrapperProperty = DependencyProperty.Register("TestWrapper", typeof(TestWrapper), typeof(TestPreview), new FrameworkPropertyMetadata(default(TestWrapper)));

        public TestWrapper TestWrapper
        {

            get { return (TestWrapper)this.GetValue(TestWrapperProperty); }

            set { this.SetValue(TestWrapperProperty, value); }

        }

    }

}
