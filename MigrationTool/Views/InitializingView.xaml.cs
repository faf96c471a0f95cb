/*
 * Code-behind for the initializing view; InitializeComponent loads its XAML content.
 */
using System.Windows.Controls;

namespace MigrationTool.Views
{
    internal partial class InitializingView : UserControl
    {
        public InitializingView()
        {
            InitializeComponent();
        }
    }
}
