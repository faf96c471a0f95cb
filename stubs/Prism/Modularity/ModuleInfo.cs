// Stand-in for Prism 6 (Prism.Wpf): a module's name and its assembly-qualified type name.
namespace Prism.Modularity
{
    public class ModuleInfo
    {
        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; }

        public string ModuleType { get; }
    }
}
