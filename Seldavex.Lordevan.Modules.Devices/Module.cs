/*
 * Prism module that registers the devices area's views with the Unity container, plus a one-way
 * converter that turns a Protocol into parsed DSP command data.
 */
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using Unity;
using Unity.Lifetime;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.Modules.Devices.ErisProtocols;
using Seldavex.Lordevan.Modules.Devices.ViewModels;
using Seldavex.Lordevan.Modules.Devices.Views;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Seldavex.Lordevan.Modules.Devices
{
    public class Module : IModule
    {
        private readonly IUnityContainer container;
        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every resolve return the same
            // LocalRegionManager, so MainView and MainViewModel work on one region scope.
            container.RegisterType<LocalRegionManager>(new ContainerControlledLifetimeManager());
            // Each view is registered under its ViewNames string, the same key MainViewModel
            // passes to RequestNavigate.
            container.RegisterView<MainView>(ViewNames.MainView);
            container.RegisterView<ScreenersView>(ViewNames.ScreenersView);
            container.RegisterView<FacilitiesView>(ViewNames.FacilitiesView);
            container.RegisterView<RiskFactorsView>(ViewNames.RiskFactorsView);
            container.RegisterView<EthnicitiesView>(ViewNames.EthnicitiesView);
            container.RegisterView<OptionsView>(ViewNames.OptionsView);
            container.RegisterView<PatientFieldsView>(ViewNames.PatientFieldsView);
            container.RegisterView<ProtocolsView>(ViewNames.ProtocolsView);
        }

        /// <summary>
        /// Exposes the main view key publicly, since ViewNames itself is internal.
        /// </summary>
        public static string MainView => ViewNames.MainView;
    }


    public class ProtocolToProtocolDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var protocol = value as Protocol;
            // Values that are not a Protocol, including null, convert to null instead of reaching
            // the parser.
            if (protocol == null) return null;
            return ProtocolAssist.ParseDspCommands(protocol);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
