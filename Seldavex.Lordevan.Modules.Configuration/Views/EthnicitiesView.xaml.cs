/*
 * Code-behind for the ethnicities view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for EthnicitiesView.xaml
    /// </summary>
    internal partial class EthnicitiesView : UserControl
    {
        public EthnicitiesView()
        {
            InitializeComponent();
        }
    }
}
