/*
 * Code-behind for a WPF user control; constructing it just builds its XAML markup.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class EditTestView : UserControl
    {
        public EditTestView()
        {
            InitializeComponent();
        }
    }
}
