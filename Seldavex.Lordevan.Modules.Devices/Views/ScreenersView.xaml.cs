/*
 * Code-behind for the screeners user control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Devices.Views
{
    internal partial class ScreenersView : UserControl
    {
        public ScreenersView()
        {
            InitializeComponent();
        }
    }
}
