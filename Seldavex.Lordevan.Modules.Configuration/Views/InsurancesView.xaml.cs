/*
 * Code-behind for the insurances view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for InsurancesView.xaml
    /// </summary>
    internal partial class InsurancesView : UserControl
    {
        public InsurancesView()
        {
            InitializeComponent();
        }
    }
}
