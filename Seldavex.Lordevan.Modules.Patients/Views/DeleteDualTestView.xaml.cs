/*
 * Backs a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class DeleteDualTestView : UserControl
    {
        public DeleteDualTestView()
        {
            InitializeComponent();
        }
    }
}
