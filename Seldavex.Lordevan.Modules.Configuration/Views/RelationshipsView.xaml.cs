/*
 * Code-behind for the relationships view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for RelationshipsView.xaml
    /// </summary>
    internal partial class RelationshipsView : UserControl
    {
        public RelationshipsView()
        {
            InitializeComponent();
        }
    }
}
