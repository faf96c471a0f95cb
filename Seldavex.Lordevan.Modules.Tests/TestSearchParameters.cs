/*
 * Serializable settings that MainViewModel stores on each search and restores at construction:
 * sort order and two exclusion flags.
 */
using System;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Tests
{
    [Serializable]
    public class TestSearchParameters
    {
        public SortExportProperty SortBy { get; set; }

        public bool AreIncompletesExcluded { get; set; }

        public bool AreExportedExcluded { get; set; }
    }
}
