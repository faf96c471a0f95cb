/*
 * Hosts the patients main screen. On navigation in, it turns off device updates and fills three
 * local regions with the patient list, selected-patient and selected-test views. On navigation
 * away, it clears the selected overview and unchecks every listed patient. IsNavigationTarget
 * returns true, so Prism reuses this instance.
 */
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsPresenting;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class MainViewModel : INavigationAware
    {
        private readonly IDeviceService deviceService;
        private readonly IPatientListService patientListService;
        private readonly IRegionManager regionManager;

        public MainViewModel(LocalRegionManager localRegionManager,
                             PatientRecordService patientRecordService,
                             TestService testService,
                             IDeviceService deviceService,
                             IPatientListService patientListService)
        {
            this.deviceService = deviceService;
            this.patientListService = patientListService;

            PatientRecordService = patientRecordService;
            TestService          = testService;
            // The three regions are resolved through the region manager supplied by
            // LocalRegionManager.
            regionManager        = localRegionManager.RegionManager;
        }

        #region Services

        public PatientRecordService PatientRecordService { get; }
        public TestService TestService { get; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Device updates are switched off here. OnNavigatedFrom does not switch them back on.
            deviceService.IsUpdateEnabled = false;
            regionManager.RequestNavigate(RegionNames.PatientListRegion, ViewNames.PatientListView);
            regionManager.RequestNavigate(RegionNames.SelectedPatientRegion, ViewNames.SelectedPatientView);
            regionManager.RequestNavigate(RegionNames.SelectedTestRegion, ViewNames.SelectedTestView);
        }

        #endregion

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation request to its view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            PatientRecordService.SelectedOverview = null;
            // Each overview's IsSelected flag is cleared so no checked patients remain when the
            // screen is shown again.
            foreach (var patientOverview in patientListService.PatientOverviews)
            {
                patientOverview.IsSelected = false;
            }
        }
    }
}
