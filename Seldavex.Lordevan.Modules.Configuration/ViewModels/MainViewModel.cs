/*
 * Configuration shell view model that maps the selected tab to a view and navigates the content
 * region to it. Setting SelectedTabItem raises change notification and navigates at once. Arriving
 * at this view turns off device updates and navigates again to the current tab, so the content
 * region is filled each time the shell is shown.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class MainViewModel : NavigationViewModelBase
	{
		private readonly IDeviceService deviceService;
		private Enumerations.Configuration selectedTabItem;
		private readonly IRegionManager regionManager;

		/// <summary>
		/// Uses the RegionManager taken from the LocalRegionManager, so navigation targets that
		/// manager's ContentRegion; the initial tab is Screeners.
		/// </summary>
		public MainViewModel(
			LocalRegionManager regionManager,
			IDeviceService deviceService)
		{
			this.deviceService = deviceService;
			this.regionManager = regionManager.RegionManager;

			SelectedTabItem = Enumerations.Configuration.Screeners;
		}

		protected override string ViewName => ViewNames.MainView;

		public Enumerations.Configuration SelectedTabItem
		{
			get => selectedTabItem;
			set
			{
				if (value == selectedTabItem) return;
				selectedTabItem = value;
				OnPropertyChanged(nameof(SelectedTabItem));
				// Navigation happens only when the tab actually changes, because the setter
				// returns early on an equal value.
				SwitchContent();
			}
		}

		private void SwitchContent()
		{
			switch (SelectedTabItem)
			{
				case Enumerations.Configuration.Screeners:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.ScreenersView);
					break;

				case Enumerations.Configuration.Facility:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.FacilitiesView);
					break;

				case Enumerations.Configuration.Physician:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.PhysiciansView);
					break;

				case Enumerations.Configuration.RiskFactors:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.RiskFactorsView);
					break;

				case Enumerations.Configuration.Ethnicity:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.EthnicitiesView);
					break;

				case Enumerations.Configuration.Language:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.LanguagesView);
					break;

				case Enumerations.Configuration.Insurance:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.InsurancesView);
					break;

				case Enumerations.Configuration.Race:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.RacesView);
					break;

				case Enumerations.Configuration.NurseryType:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.NurseryTypesView);
					break;

				case Enumerations.Configuration.EducationLevel:
						regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.EducationLevelView);
						break;

				case Enumerations.Configuration.Relationship:
					regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.RelationshipsView);
					break;

				// A tab value with no mapped view throws, so any new Configuration member needs a
				// case here.
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}

		public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
		{
			// Device updates are switched off before the content is shown; re-running
			// SwitchContent restores the current tab's view.
			deviceService.IsUpdateEnabled = false;

			SwitchContent();
		}
	}
}
