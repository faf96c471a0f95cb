using Unity;

namespace Seldavex.Lordevan.Utilities
{
    public static class UnityExtensions
    {
        /// <summary>
        /// Registers a view under the name regions navigate to.
        /// </summary>
        public static void RegisterView<T>(this IUnityContainer container, string name)
        {
            container.RegisterType<object, T>(name);
        }
    }
}
