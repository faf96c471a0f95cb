/*
 * Holds its own newly created Prism RegionManager, kept apart from any other manager and exposed
 * read-only.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration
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
