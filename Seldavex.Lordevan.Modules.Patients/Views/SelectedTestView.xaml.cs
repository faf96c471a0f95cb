/*
 * Code-behind for a user control that only initializes the component defined in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class SelectedTestView : UserControl
    {
        public SelectedTestView()
        {
            InitializeComponent();
        }
    }
}
