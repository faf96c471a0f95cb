/*
 * Turns a failed Prism navigation into an exception: an error on the result is logged and then
 * thrown, and a result without an error passes silently.
 */
using log4net;
using Prism.Regions;

namespace Seldavex.Lordevan.Utilities {
    public static class NavigationGuard {

        private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Utilities.NavigationGuard");

        public static void EnsureNavigation(NavigationResult navigationResult) {
            if (navigationResult.Error != null) {
                Log.Error(navigationResult.Error);
                throw navigationResult.Error;
            }
        }
    }
}
