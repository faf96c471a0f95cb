/*
 * Code-behind for the nursery types view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for NurseryTypesView.xaml
    /// </summary>
    internal partial class NurseryTypesView : UserControl
    {
        public NurseryTypesView()
        {
            InitializeComponent();
        }
    }
}
