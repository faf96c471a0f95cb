/*
 * Code-behind for the physicians view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for PhysiciansView.xaml
    /// </summary>
    internal partial class PhysiciansView : UserControl
    {
        public PhysiciansView()
        {
            InitializeComponent();
        }
    }
}
