using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    /// <summary>
    /// Provides a <see cref="ViewModelBase"/> for binding to lists of codes
    /// in the backend that are in <see cref="CodeTextBase"/> objects.
    /// </summary>
    /// <typeparam name="T">The type of <see cref="CodeTextBase"/> for the view model.</typeparam>
    class CodeTextBaseListViewModel<T> : ViewModelBase where T : CodeTextBase, new()
    {
        private readonly ListService<T> listService;
        private IList<string> items;
        private PropertyObserver<PatientRecordService> patientObserver;

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="patientRecordService">The patient record service.</param>
        /// <param name="testService">The test service.</param>
        /// <param name="listService">A service representing the code item list.</param>
        public CodeTextBaseListViewModel(
            PatientRecordService patientRecordService,
            TestService testService,
            ListService<T> listService)
        {
            this.listService = listService;

            // Held in a field so the observer stays reachable for as long as this view model
            // exists.
            patientObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(
                service => service.SelectedPatientRecord,
                SelectedPatientRecordChanged);
        }

        /// <summary>
        /// Gets the items of the code.
        /// </summary>
        public IList<string> Items
        {
            get { return items; }
            private set
            {
                // Lists compare by reference, so any newly built list raises a change, even one
                // with the same contents.
                if (Equals(value, items))
                    return;

                items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Gets or sets whether an empty string should be included in the list.
        /// </summary>
        /// <remarks>
        /// If this is <b>true</b>, the empty value will be added to the list before it is sorted.
        /// </remarks>
        public bool IncludeEmpty { get; set; }

        /// <summary>
        /// Loads items into the view model.
        /// </summary>
        public void LoadItems()
        {
            // Setting null first makes bound controls drop the old list before the new one is
            // assigned.
            Items = null;
            var list = new List<string>(listService.Items.Select(item => item.Text));

            if (IncludeEmpty)
                list.Add(string.Empty);


            // Ordinal order puts the empty entry first and uppercase before lowercase, e.g. "",
            // "Zulu", "abc".
            list.Sort(string.CompareOrdinal);
            Items = list;
        }

        /// <summary>
        /// Handles changes to <see cref="PatientRecordService.SelectedPatientRecord"/>.
        /// </summary>
        /// <param name="patientRecordService">The patient record service.</param>
        private void SelectedPatientRecordChanged(PatientRecordService patientRecordService)
        {
            // With no patient selected, the current list is left unchanged.
            if (patientRecordService.SelectedPatientRecord == null)
                return;

            Items = null;
            // The list is rebuilt from the service each time, so values added for a previously
            // selected patient are dropped.
            var list = new List<string>(listService.Items.Select(item => item.Text));

            foreach (var value in GetPatientValues(patientRecordService.SelectedPatientRecord))
            {
                // Null or empty values are skipped and duplicates are added once. If a patient's
                // two language values are equal, one entry results.
                if (!string.IsNullOrEmpty(value) && !list.Contains(value))
                    list.Add(value);
            }

            // Added after the patient values, so the list holds at most one empty entry.
            if (IncludeEmpty)
                list.Add(string.Empty);

            list.Sort(string.CompareOrdinal);
            Items = list;
        }

        /// <summary>
        /// Gets the patient values that aren't in the backend DB for this code.
        /// </summary>
        /// <param name="patientRecord">The selected patient record.</param>
        /// <returns>The patient values.</returns>
        private string[] GetPatientValues(PatientRecord patientRecord)
        {
            // Matches exact types only; a subclass of a listed type reaches the exception.
            if (typeof(T) == typeof(EthnicityDescription))
                return new[] { patientRecord.AdditionalInformation.Ethnicity };
            if (typeof(T) == typeof(EducationLevelDescription))
                return new[] { patientRecord.AdditionalInformation.EducationLevel };
            if (typeof(T) == typeof(InsuranceDescription))
                return new[] { patientRecord.AdditionalInformation.Insurance };
            if (typeof(T) == typeof(LanguageDescription))
                return new[] { patientRecord.AdditionalInformation.Language, patientRecord.AdditionalInformation.AlternateContactLanguage };
            if (typeof(T) == typeof(NurseryTypeDescription))
                return new[] { patientRecord.AdditionalInformation.NurseryType };
            if (typeof(T) == typeof(RaceDescription))
                return new[] { patientRecord.AdditionalInformation.Race, patientRecord.AdditionalInformation.MothersRace };
            if (typeof(T) == typeof(PhysicianDescription))
                return new[] { patientRecord.AdditionalInformation.PrimaryCareProvider };
            if (typeof(T) == typeof(VisualOralLanguageDescription))
                return new[] { patientRecord.AdditionalInformation.MothersVisualOralLanguage };
            if (typeof(T) == typeof(RelationshipDescription))
                return new[] { patientRecord.AdditionalInformation.AlternateContactRelationship };
            if (typeof(T) == typeof(Facility))
                return new[] { patientRecord.AdditionalInformation.BirthFacility };

            // An unlisted T fails only when a patient is first selected, not at construction.
            throw new ArgumentOutOfRangeException(string.Format(
                "{0} was not covered by CodeTextBaseListViewModel.GetPatientValue()", typeof(T)));
        }
    }
}
