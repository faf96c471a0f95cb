/*
 * Code-behind for the races view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for RacesView.xaml
    /// </summary>
    internal partial class RacesView : UserControl
    {
        public RacesView()
        {
            InitializeComponent();
        }
    }
}
