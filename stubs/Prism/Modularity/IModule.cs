// Stand-in for Prism 6 (Prism.Wpf): a module, built through the container and initialized by the bootstrapper.
namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
