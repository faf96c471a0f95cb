/*
 * Builds the sorted facility name lists that the drop-downs bind to. Names come from the facility
 * list service, plus any value already on the current record that the service lacks, so an
 * existing entry still shows. Two property observers rebuild the lists whenever the selected
 * patient record or the selected test changes. Each rebuild first sets the property to null, then
 * assigns a new list. LoadFacilities lets a caller rebuild Facilities around a name it supplies.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    public class FacilityListViewModel : ViewModelBase
    {
        private readonly ListService<Facility> facilityListService;

        public FacilityListViewModel(PatientRecordService patientRecordService
            , TestService testService, ListService<Facility> facilityListService)
        {
            this.facilityListService = facilityListService;
            // Each handler receives the observed service itself and reads the current selection
            // from it.
            patientObserver = new PropertyObserver<PatientRecordService>(patientRecordService).RegisterHandler(
                service => service.SelectedPatientRecord, SelectedPatientRecordChanged);
            testObserver = new PropertyObserver<TestService>(testService).RegisterHandler(
                service => service.SelectedTest, SelectedTestChanged);

            // Both handlers set Facilities. When a patient record is also selected, the patient
            // handler runs second and its list replaces the one from the test handler.
            SelectedTestChanged(testService);
            SelectedPatientRecordChanged(patientRecordService);
        }

        private IList<string> facilities;
        public IList<string> Facilities
        {
            get { return facilities; }
            private set
            {
                if (Equals(value, facilities))
                    return;
                facilities = value;
                OnPropertyChanged("Facilities");
            }
        }

        private IList<string> birthFacilities;
        public IList<string> BirthFacilities
        {
            get { return birthFacilities; }
            private set
            {
                if (Equals(value, birthFacilities))
                    return;
                birthFacilities = value;
                OnPropertyChanged("BirthFacilities");
            }
        }

        /// <summary>
        /// Unlike the handlers, this adds includedFacility even when it is null or blank, and it
        /// does not call EnsureEmptyValue. Example: items "B","A" with includedFacility "C" give
        /// "A","B","C".
        /// </summary>
        public void LoadFacilities(string includedFacility)
        {
            // Facilities passes through null before the new list arrives, so bindings see two
            // change notifications for each rebuild.
            Facilities = null;

            var facilities = new List<string>(facilityListService.Items.Select(facility => facility.Name));

            if (!facilities.Contains(includedFacility))
                facilities.Add(includedFacility);

            // An ordinal sort compares character codes, so every uppercase letter sorts before
            // every lowercase one: "Zeta" comes before "alpha".
            facilities.Sort(string.CompareOrdinal);

            Facilities = facilities;
        }

        private PropertyObserver<PatientRecordService> patientObserver;
        private void SelectedPatientRecordChanged(PatientRecordService patientRecordService)
        {
            // With no record selected, both lists keep their previous contents.
            if (patientRecordService.SelectedPatientRecord == null)
                return;

            BirthFacilities = null;
            Facilities = null;

            var birthFacilities = new List<string>(facilityListService.Items.Select(facility => facility.Name));
            // The two lists start equal, but each gets its own extra value: the birth list takes
            // BirthFacility, the other takes ReasonNotScreenedFacility.
            var facilities = new List<string>(birthFacilities);

            // set birth facility
            if (patientRecordService.SelectedPatientRecord.AdditionalInformation.BirthFacility != null)
            {
                // Only null is filtered out above, so an empty or blank value is still added here,
                // unlike in SelectedTestChanged.
                if (!birthFacilities.Contains(patientRecordService.SelectedPatientRecord.AdditionalInformation.BirthFacility))
                    birthFacilities.Add(patientRecordService.SelectedPatientRecord.AdditionalInformation.BirthFacility);
            }

            // set reason not screened facility
            if (patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedFacility != null)
            {
                if (!facilities.Contains(patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedFacility))
                    facilities.Add(patientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedFacility);
            }

            // EnsureEmptyValue runs before sorting, so anything it adds is ordered together with
            // the other names.
            birthFacilities.EnsureEmptyValue();
            facilities.EnsureEmptyValue();
            birthFacilities.Sort(string.CompareOrdinal);
            facilities.Sort(string.CompareOrdinal);

            BirthFacilities = birthFacilities;
            Facilities = facilities;
        }

        private PropertyObserver<TestService> testObserver;
        private void SelectedTestChanged(TestService testService)
        {
            // With no test selected, Facilities keeps its previous contents.
            if (testService.SelectedTest == null)
                return;

            Facilities = null;

            var facilities = new List<string>(facilityListService.Items.Select(facility => facility.Name));

            string facility = string.Empty;

            // For a dual test, only the left test's Facility is taken into account.
            if (testService.SelectedTest is SingleTestWrapper singleTest)
                facility = singleTest.Test.Facility;
            else if (testService.SelectedTest is DualTestWrapper dualTest)
                facility = dualTest.LeftTest.Facility;

            // A null, empty or whitespace facility adds nothing, so the list is just the service's
            // names.
            if (!string.IsNullOrWhiteSpace(facility))
            {
                if (!facilities.Contains(facility))
                    facilities.Add(facility);
            }

            facilities.EnsureEmptyValue();
            facilities.Sort(string.CompareOrdinal);

            Facilities = facilities;
        }
    }
}
