using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Tests.Views
{
    /// <summary>
    /// Interaction logic for ExportingView.xaml
    /// </summary>
    partial class ExportingView : UserControl
    {
        /// <summary>
        /// Progress dialog view; its view model closes it through RequestClose.
        /// </summary>
        public ExportingView()
        {
            InitializeComponent();
        }
    }
}
