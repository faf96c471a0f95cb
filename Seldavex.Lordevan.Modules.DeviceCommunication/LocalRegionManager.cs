/*
 * Wraps one RegionManager, created in the constructor, that the module shares as a container
 * singleton.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    class LocalRegionManager
    {
        public LocalRegionManager()
        {
            RegionManager = new RegionManager();
        }
        public IRegionManager RegionManager { get; }

    }
}
