/*
 * Code-behind for the languages view, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for LanguagesView.xaml
    /// </summary>
    internal partial class LanguagesView : UserControl
    {
        public LanguagesView()
        {
            InitializeComponent();
        }
    }
}
