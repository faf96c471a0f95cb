/*
 * Searches all tests for an export list. Search filters the query's tests by date range and flags,
 * sorts them and keeps the full result, then shows its first page. LoadMore widens the shown tests
 * by one page, and GetTests cuts any page from the same result, so both depend on an earlier
 * Search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsParsing;

namespace Seldavex.Lordevan.Services.TestsPresenting
{
    /// <summary>
    /// Searches are made on worker threads, so the loaded tests are replaced as a whole and
    /// announced rather than changed in place.
    /// </summary>
    public class TestListService : BindableBase, ITestListService
    {
        public const int PageSize = 50;

        private readonly ITestQuery testQuery;
        private readonly IPatientDataStore patientDataStore;
        private readonly TestDataParserService testDataParserService;

        /// <summary>
        /// The full sorted search result. It is empty until Search runs, so LoadMore and GetTests
        /// return nothing before then.
        /// </summary>
        private List<Test> matchingTests = new List<Test>();
        private IReadOnlyList<Test> tests = new List<Test>();

        public TestListService(ITestQuery testQuery, IPatientDataStore patientDataStore, TestDataParserService testDataParserService)
        {
            this.testQuery = testQuery;
            this.patientDataStore = patientDataStore;
            this.testDataParserService = testDataParserService;
        }

        public IReadOnlyList<Test> Tests
        {
            get => tests;
            private set => SetProperty(ref tests, value);
        }

        public int MatchingTestsCount => matchingTests.Count;

        /// <summary>
        /// Newest first by date; by patient ID or last name, the newest first within a patient.
        /// </summary>
        public void Search(DateTime? fromDate, DateTime? toDate, SortExportProperty sortProperty, bool excludeIncompleteTests, bool excludeExportedTests)
        {
            // Both dates lose their time of day. A toDate at 15:30 still takes every test up to
            // the following midnight, because a test must be earlier than the start of the next
            // day.
            var matching = testQuery.Query().Where(test =>
                (fromDate == null || test.Date >= fromDate.Value.Date)
                && (toDate == null || test.Date < toDate.Value.Date.AddDays(1))
                && !(excludeIncompleteTests && test.IsIncomplete)
                && !(excludeExportedTests && test.IsExported));

            switch (sortProperty)
            {
                case SortExportProperty.PatientId:
                    matching = matching.OrderBy(test => test.PatientRecord.PatientId).ThenByDescending(test => test.Date);
                    break;
                case SortExportProperty.LastName:
                    matching = matching.OrderBy(test => test.PatientRecord.LastName).ThenByDescending(test => test.Date);
                    break;
                default:
                    matching = matching.OrderByDescending(test => test.Date);
                    break;
            }

            matchingTests = matching.ToList();
            // Raised by hand because the count is computed from matchingTests, which gives no
            // notice of its own. It comes before Tests is set, so observers of Tests already see
            // the new count.
            RaisePropertyChanged(nameof(MatchingTestsCount));
            Tests = matchingTests.Take(PageSize).ToList();
        }

        public void LoadMore()
        {
            // With 50 shown, 100 are taken; once all matches are shown, the list keeps its length.
            Tests = matchingTests.Take(Tests.Count + PageSize).ToList();
        }

        public IEnumerable<Test> GetTests(int page)
        {
            // Page 2 skips 100 and takes 50; a page past the end is empty.
            return matchingTests.Skip(page * PageSize).Take(PageSize).ToList();
        }

        public int GetTotalTestCount()
        {
            // Counts every test the query returns, with no search filter applied.
            return testQuery.Query().Count;
        }

        public void MarkAsExported(IEnumerable<Test> tests)
        {
            foreach (var test in tests)
            {
                // The flag is set and stored one test at a time, so an error partway leaves the
                // earlier tests stored as exported.
                test.IsExported = true;
                patientDataStore.UpdateTest(test);
            }
        }

        public TestDetails GetTestDetails(Test test) => testDataParserService.Parse(test);
    }
}
