/*
 * Code-behind for the main view; InitializeComponent loads its XAML content.
 */
using System.Windows.Controls;

namespace MigrationTool.Views
{
    internal partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
