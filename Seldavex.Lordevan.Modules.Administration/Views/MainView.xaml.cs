/*
 * Builds the view, then makes regions declared inside ContentControl register with the shared
 * local region manager.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.Views
{
    internal partial class MainView
    {
        public MainView(LocalRegionManager localRegionManager)
        {
            InitializeComponent();
            RegionManager.SetRegionManager(ContentControl, localRegionManager.RegionManager);
        }
    }
}
