// Stand-in for Prism 6 (Prism.Wpf): a module catalog filled from code, kept in the order modules are added.
using System.Collections.Generic;

namespace Prism.Modularity
{
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => modules;

        public void AddModule(ModuleInfo moduleInfo) => modules.Add(moduleInfo);
    }
}
