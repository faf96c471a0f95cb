/*
 * Main view that points its ContentControl at the shared LocalRegionManager's region manager, so
 * regions inside that control are handled by that manager.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Modularity;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    internal partial class MainView : UserControl
    {
        public MainView(LocalRegionManager localRegionManager)
        {
            InitializeComponent();
            RegionManager.SetRegionManager(this.ContentControl, localRegionManager.RegionManager);
        }
    }
}
