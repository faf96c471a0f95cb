/*
 * Creates one Prism RegionManager at construction and exposes it read-only for sharing.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Devices
{
    internal class LocalRegionManager
    {
        public LocalRegionManager()
        {
            RegionManager = new RegionManager();
        }

        public IRegionManager RegionManager { get; }
    }
}
