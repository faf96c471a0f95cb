/*
 * Code-behind for the migrating view; InitializeComponent loads its XAML content.
 */
using System.Windows.Controls;

namespace MigrationTool.Views
{
    internal partial class MigratingView : UserControl
    {
        public MigratingView()
        {
            InitializeComponent();
        }
    }
}
