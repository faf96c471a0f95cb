/*
 * Holds its own Prism region manager, which MainView attaches to its content control.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration
{
    internal class LocalRegionManager
    {
        public IRegionManager RegionManager { get; }
    
        public LocalRegionManager()
        {
            this.RegionManager = new RegionManager();
        }
    }
}
