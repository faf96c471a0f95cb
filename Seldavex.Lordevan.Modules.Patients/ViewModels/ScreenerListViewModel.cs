/*
 * Maintains the sorted list of screener ids offered for selection, rebuilt from the configured
 * screeners when the selected test or the selected patient record changes. Each rebuild adds the
 * screener currently in use when it is not configured, so an existing value still appears as a
 * choice. Both handlers overwrite Screeners, so the list reflects whichever change arrived last.
 * LoadScreeners offers a third, public way to rebuild it around a given value.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Services.Patients;
    using Seldavex.Lordevan.Services.TestsPresenting;
    using Seldavex.Lordevan.Utilities;

    public class ScreenerListViewModel : ViewModelBase
    {
        private readonly ListService<Screener> screenerListService;
        private IList<string> screeners;
        private PropertyObserver<TestService> testObserver;
        private PropertyObserver<PatientRecordService> patientObserver;

        public ScreenerListViewModel(TestService testService, PatientRecordService patientRecordService, ListService<Screener> screenerListService)
        {
            this.screenerListService = screenerListService;

            testObserver = new PropertyObserver<TestService>(testService)
                .RegisterHandler(service => service.SelectedTest, SelectedTestChanged);

            patientObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(service => service.SelectedPatientRecord, SelectedPatientRecordChanged);

            // Both handlers run once here so Screeners is filled before any change arrives; the
            // patient handler runs second, so its list is the one that remains.
            SelectedTestChanged(testService);
            SelectedPatientRecordChanged(patientRecordService);
        }

        public IList<string> Screeners
        {
            get
            {
                return screeners;
            }

            private set
            {
                if (Equals(value, screeners))
                {
                    return;
                }

                screeners = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the list so that includedScreener is in it; unlike the two handlers, it adds no
        /// empty entry and does not skip a null or blank value.
        /// </summary>
        public void LoadScreeners(string includedScreener)
        {
            // Cleared first, so bindings see the list disappear and then the rebuilt one arrive.
            Screeners = null;

            var screenerList = new List<string>(screenerListService.Items.Select(screener => screener.Id));

            if (!screenerList.Contains(includedScreener))
            {
                screenerList.Add(includedScreener);
            }

            // Ordinal comparison orders by character code, for example "B2" before "a1".
            screenerList.Sort(string.CompareOrdinal);
            Screeners = screenerList;
        }

        private void SelectedTestChanged(TestService testService)
        {
            Screeners = null;

            // With no selected test, the list stays null.
            if (testService.SelectedTest == null)
            {
                return;
            }

            var screenerList = new List<string>(screenerListService.Items.Select(screener => screener.Id));

            var screener = string.Empty;

            // A single test supplies its own screener and a dual test supplies its left test's;
            // any other type leaves the value empty, so nothing is added.
            if (testService.SelectedTest is Seldavex.Lordevan.Services.TestsParsing.SingleTestWrapper)
            {
                screener = ((Seldavex.Lordevan.Services.TestsParsing.SingleTestWrapper)testService.SelectedTest).Test.Screener;
            }
            else if (testService.SelectedTest is Seldavex.Lordevan.Services.TestsParsing.DualTestWrapper)
            {
                screener = ((Seldavex.Lordevan.Services.TestsParsing.DualTestWrapper)testService.SelectedTest).LeftTest.Screener;
            }

            // A blank screener, or one already configured, is not added again.
            if (!string.IsNullOrWhiteSpace(screener) && !screenerList.Contains(screener))
            {
                screenerList.Add(screener);
            }

            screenerList.EnsureEmptyValue();
            screenerList.Sort(string.CompareOrdinal);
            Screeners = screenerList;
        }

        private void SelectedPatientRecordChanged(PatientRecordService patientRecordService)
        {
            Screeners = null;

            if (patientRecordService.SelectedPatientRecord == null)
            {
                return;
            }

            var screenerList = new List<string>(screenerListService.Items.Select(screener => screener.Id));

            // Only a non-null ReasonNotScreenedScreener missing from the configured ids is added.
            // For example, configured B and A with a record value of C become A, B and C after the
            // sort, together with whatever EnsureEmptyValue contributes.
            if (patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedScreener != null
                && !screenerList.Contains(patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedScreener))
            {
                screenerList.Add(patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedScreener);
            }

            screenerList.EnsureEmptyValue();
            screenerList.Sort(string.CompareOrdinal);
            Screeners = screenerList;
        }
    }
}
