/*
 * Code-behind for the facilities view, registered by Module under its ViewNames key; the
 * constructor only loads its markup.
 */
using Seldavex.Lordevan.Translations.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for FacilitiesView.xaml
    /// </summary>
    internal partial class FacilitiesView : UserControl
    {
        public FacilitiesView()
        {
            InitializeComponent();
        }
    }
}
