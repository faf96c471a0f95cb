// Stand-in for Prism 6 (Prism.Wpf): the region manager with the attached RegionName and RegionManager properties.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    /// <summary>
    /// Regions here come only from named hosts that wait in a list until a manager is found on or
    /// above them; Prism builds its regions through its region adapters instead.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionPropertyChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(OnRegionPropertyChanged));

        private readonly Dictionary<string, Region> regions = new Dictionary<string, Region>();

        /// <summary>
        /// The container views are resolved from by name; the bootstrapper sets it.
        /// </summary>
        internal static IUnityContainer ViewContainer { get; set; }

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject obj) => (IRegionManager)obj.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback) =>
            RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters) =>
            RequestNavigate(regionName, source, null, navigationParameters);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var target = new Uri(source, UriKind.RelativeOrAbsolute);
            if (Region.PendingHosts.Count > 0)
            {
                RegisterPendingHosts();
            }

            if (regions.TryGetValue(regionName, out var region))
            {
                region.RequestNavigate(target, navigationCallback, navigationParameters);
                return;
            }

            var error = new InvalidOperationException($"No region named '{regionName}' is known to this region manager.");
            navigationCallback?.Invoke(new NavigationResult(error));
        }

        private static void OnRegionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl becomes a region here; Prism also adapts ItemsControl and
            // Selector hosts.
            if (d is ContentControl host && GetRegionName(host) != null && !Region.PendingHosts.Contains(host))
            {
                Region.PendingHosts.Add(host);
            }

            RegisterPendingHosts();
        }

        private static void RegisterPendingHosts()
        {
            foreach (ContentControl host in Region.PendingHosts.ToArray())
            {
                // A host whose name its manager already holds replaces the older region here,
                // whereas Prism's region collection throws on a duplicate name.
                if (FindRegionManager(host) is RegionManager manager)
                {
                    Region.PendingHosts.Remove(host);

                    // A view built again brings new hosts under the same names; the newest is the one shown.
                    manager.regions[GetRegionName(host)] = new Region(host);
                }
            }
        }

        /// <summary>
        /// The manager set on the host itself or on the nearest element above it.
        /// </summary>
        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                var manager = GetRegionManager(element);
                if (manager != null)
                {
                    return manager;
                }

                element = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }

            return null;
        }
    }
}
