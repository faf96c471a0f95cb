/*
 * Code-behind for the risk factors view, registered by Module under its ViewNames key; the
 * constructor only loads its markup.
 */
using Seldavex.Lordevan.Translations.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for RiskFactorsView.xaml
    /// </summary>
    internal partial class RiskFactorsView : UserControl
    {
        public RiskFactorsView()
        {
            InitializeComponent();
        }
    }
}
