/*
 * Follows the selected patient of PatientRecordService and rebuilds that patient's tests as
 * wrappers whenever the record changes. Tests of both ears with the same method and date are
 * paired into one DualTestWrapper, and all other tests stay single. SelectedTest is cleared when
 * the record turns to another patient or to none, and is kept otherwise. Deleting and saving write
 * through the patient data store, then select what remains or the edited wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.TestsPresenting
{
    /// <summary>
    /// The tests of the selected patient as the patient screen lists them, the test selected among
    /// them, and its changes and deletion.
    /// </summary>
    public class TestService : BindableBase
    {
        private readonly IPatientDataStore patientDataStore;
        /// <summary>
        /// Held for the service's lifetime; its handler rebuilds TestWrappers on each change of
        /// SelectedPatientRecord.
        /// </summary>
        private readonly PropertyObserver<PatientRecordService> patientObserver;

        private ITestWrapper selectedTest;
        private List<ITestWrapper> testWrappers = new List<ITestWrapper>();

        public TestService(IPatientDataStore patientDataStore, PatientRecordService patientRecordService)
        {
            this.patientDataStore = patientDataStore;
            patientObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(service => service.SelectedPatientRecord, SelectedPatientRecordChanged);
        }

        public ITestWrapper SelectedTest
        {
            get => selectedTest;
            set => SetProperty(ref selectedTest, value);
        }

        /// <summary>
        /// Newest first. The tests of both ears with the same method and time form one dual test.
        /// </summary>
        public List<ITestWrapper> TestWrappers
        {
            get => testWrappers;
            private set => SetProperty(ref testWrappers, value);
        }

        public void Delete(SingleTestWrapper singleTest)
        {
            patientDataStore.DeleteTest(singleTest.Test);
            SelectedTest = null;
        }

        /// <summary>
        /// Deletes the chosen ears; the other one stays selected as a single test.
        /// </summary>
        public void Delete(DualTestWrapper dualTest, bool deleteLeft, bool deleteRight)
        {
            if (deleteLeft)
            {
                patientDataStore.DeleteTest(dualTest.LeftTest);
            }

            if (deleteRight)
            {
                patientDataStore.DeleteTest(dualTest.RightTest);
            }

            // If only the left test is deleted, the right one stays as a single test, and if only
            // the right is deleted, the left one stays. Deleting both clears the selection, and
            // deleting neither keeps the dual test.
            SelectedTest = deleteLeft && deleteRight ? null
                : deleteLeft ? new SingleTestWrapper(dualTest.RightTest)
                : deleteRight ? new SingleTestWrapper(dualTest.LeftTest)
                : (ITestWrapper)dualTest;
        }

        /// <summary>
        /// Stores the edited tests in place of the original ones, which must still be stored, and
        /// selects the edited test.
        /// </summary>
        /// <exception cref="ArgumentNullException">The original test is no longer stored.</exception>
        public void SaveChanges(ITestWrapper originalTest, ITestWrapper editedTest)
        {
            // The patient is found through the first wrapped test.
            var original = originalTest?.Tests.First();
            var storedTests = original == null ? null : patientDataStore.Read(original.PatientRecord.Id)?.Tests;
            // The exception follows a null original, a patient that reads as null or has no tests,
            // or any original test whose ID is missing from the stored tests.
            if (storedTests == null || originalTest.Tests.Any(test => storedTests.All(stored => stored.Id != test.Id)))
            {
                throw new ArgumentNullException(nameof(originalTest), "The test is no longer stored.");
            }

            (editedTest as DualTestWrapper)?.TransferChangesFromLeftToRight();
            // For a dual test the shared fields were copied to the right test just before, so both
            // stored ears agree on screener, facility and screening stage.
            foreach (var test in editedTest.Tests)
            {
                patientDataStore.UpdateTest(test);
            }

            // The edited wrapper itself is selected, not one rebuilt from the store.
            SelectedTest = editedTest;
        }

        private void SelectedPatientRecordChanged(PatientRecordService patientRecordService)
        {
            var patientRecord = patientRecordService.SelectedPatientRecord;
            // The selection survives only when the new record is the same patient, as when a save
            // reads it back.
            if (patientRecord == null || SelectedTest?.Tests.First().PatientRecord?.Id != patientRecord.Id)
            {
                SelectedTest = null;
            }

            // A null record gives an empty list rather than null, so bindings always have a list.
            TestWrappers = patientRecord == null ? new List<ITestWrapper>() : ToTestWrappers(patientRecord.Tests);
        }

        private static List<ITestWrapper> ToTestWrappers(IEnumerable<Test> tests)
        {
            var wrappers = new List<ITestWrapper>();
            // Grouped by method and date together, so a left and a right test with the same date
            // but different methods stay single.
            foreach (var sameTime in tests.GroupBy(test => new { test.Method, test.Date }))
            {
                var left = sameTime.Where(test => test.Side == EarSide.Left).ToList();
                var right = sameTime.Where(test => test.Side == EarSide.Right).ToList();
                // Pairing needs exactly one left test, one right test and nothing else in the
                // group; two left tests and one right test give three single tests.
                if (left.Count == 1 && right.Count == 1 && sameTime.Count() == 2)
                {
                    wrappers.Add(new DualTestWrapper(left[0], right[0]));
                }
                else
                {
                    wrappers.AddRange(sameTime.Select(test => new SingleTestWrapper(test)));
                }
            }

            // OrderByDescending is stable, so wrappers with equal dates keep their grouping order.
            return wrappers.OrderByDescending(wrapper => wrapper.Date).ToList();
        }
    }
}
