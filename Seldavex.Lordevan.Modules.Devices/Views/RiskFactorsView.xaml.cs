/*
 * Code-behind for the risk factors user control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Devices.Views
{
    internal partial class RiskFactorsView : UserControl
    {
        public RiskFactorsView()
        {
            InitializeComponent();
        }
    }
}
