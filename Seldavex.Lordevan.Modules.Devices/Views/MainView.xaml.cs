/*
 * Loads the main layout, then attaches the shared local region manager to its ContentControl so
 * module navigation fills that control.
 */
using Prism.Regions;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Devices.Views
{
    internal partial class MainView : UserControl
    {
        public MainView(LocalRegionManager localRegionManager)
        {
            InitializeComponent();
            RegionManager.SetRegionManager(ContentControl, localRegionManager.RegionManager);
        }
    }
}
