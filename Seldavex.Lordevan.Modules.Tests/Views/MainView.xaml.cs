/*
 * Code-behind for the view registered under ViewNames.MainView, which MainViewModel also reports
 * as its ViewName; the constructor only loads the XAML.
 */
using System.Windows.Controls;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Tests.ViewModels;

namespace Seldavex.Lordevan.Modules.Tests.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
