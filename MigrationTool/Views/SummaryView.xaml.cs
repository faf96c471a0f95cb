/*
 * Code-behind for the summary view; InitializeComponent loads its XAML content.
 */
using System.Windows.Controls;

namespace MigrationTool.Views
{
    internal partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
