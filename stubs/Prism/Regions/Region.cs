// Stand-in for Prism 6 (Prism.Wpf): one region, a ContentControl that shows the views navigated to by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace Prism.Regions
{
    internal class Region : IRegionNavigationService
    {
        /// <summary>
        /// Named hosts whose region manager is not known yet: XAML names a host before its view
        /// gets a manager or is placed below one, so each is looked up again when a manager is
        /// set and before a navigation. Typed object so a navigation that finds none touches no
        /// WPF type.
        /// </summary>
        internal static readonly List<object> PendingHosts = new List<object>();

        private readonly ContentControl host;

        /// <summary>
        /// Every view this region has shown, with the name it was navigated to under.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> views = new List<KeyValuePair<string, object>>();

        public Region(ContentControl host)
        {
            this.host = host;
        }

        /// <summary>
        /// Shows the view registered under the target's name, reusing a view this region already
        /// holds under that name when it (or its DataContext) says it is the target. The view
        /// left and the view shown are told so, and the outcome goes to the callback.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(this, target, navigationParameters);
            NavigationResult result;
            try
            {
                var viewName = target.OriginalString;
                var view = views.Where(v => v.Key == viewName).Select(v => v.Value).FirstOrDefault(v => IsNavigationTarget(v, context));
                if (view == null)
                {
                    view = CreateView(viewName);
                    views.Add(new KeyValuePair<string, object>(viewName, view));
                }

                if (host.Content != null)
                {
                    Notify(host.Content, aware => aware.OnNavigatedFrom(context));
                }

                host.Content = view;
                Notify(view, aware => aware.OnNavigatedTo(context));
                result = new NavigationResult();
            }
            catch (Exception exception)
            {
                result = new NavigationResult(exception);
            }

            navigationCallback?.Invoke(result);
        }

        private static object CreateView(string viewName)
        {
            var container = RegionManager.ViewContainer;
            if (container == null || !container.IsRegistered(typeof(object), viewName))
            {
                throw new InvalidOperationException($"No view is registered under the name '{viewName}'.");
            }

            return container.Resolve<object>(viewName);
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            if (view is INavigationAware aware)
            {
                return aware.IsNavigationTarget(context);
            }

            return !((view as FrameworkElement)?.DataContext is INavigationAware viewModel) || viewModel.IsNavigationTarget(context);
        }

        private static void Notify(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware aware)
            {
                action(aware);
            }

            if ((view as FrameworkElement)?.DataContext is INavigationAware viewModel && viewModel != view)
            {
                action(viewModel);
            }
        }
    }
}
