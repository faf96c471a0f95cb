// Stand-in for Prism 6 (Prism.Wpf): the outcome of a navigation request.
using System;

namespace Prism.Regions
{
    public class NavigationResult
    {
        /// <param name="error">Why the navigation failed; null when it succeeded.</param>
        public NavigationResult(Exception error = null)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}
