using System;
using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsParsing;

namespace Seldavex.Lordevan.Services.TestsPresenting
{
    /// <summary>
    /// The tests of all patients that match a search, shown page by page.
    /// </summary>
    public interface ITestListService : INotifyPropertyChanged
    {
        /// <summary>
        /// The matching tests loaded so far, each with its patient.
        /// </summary>
        IReadOnlyList<Test> Tests { get; }

        int MatchingTestsCount { get; }

        /// <summary>
        /// Both dates count whole days; a missing one leaves that end open.
        /// </summary>
        void Search(DateTime? fromDate, DateTime? toDate, SortExportProperty sortProperty, bool excludeIncompleteTests, bool excludeExportedTests);

        void LoadMore();

        /// <summary>
        /// One page (counted from 0) of the matching tests.
        /// </summary>
        IEnumerable<Test> GetTests(int page);

        int GetTotalTestCount();

        /// <summary>
        /// Marks the tests as exported and stores that.
        /// </summary>
        void MarkAsExported(IEnumerable<Test> tests);

        TestDetails GetTestDetails(Test test);
    }
}
