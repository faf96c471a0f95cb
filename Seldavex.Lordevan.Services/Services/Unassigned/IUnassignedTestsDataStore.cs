using System;
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Unassigned
{
    /// <summary>
    /// Tests downloaded from a device without a patient, kept until they are assigned to one or
    /// deleted.
    /// </summary>
    public interface IUnassignedTestsDataStore
    {
        /// <summary>
        /// Raised after tests were added or removed.
        /// </summary>
        event EventHandler DataChanged;

        IEnumerable<Test> RestoreAll();

        void Add(IEnumerable<Test> tests);

        /// <summary>
        /// Removes the stored tests with the Guids of the given ones.
        /// </summary>
        void Remove(List<Test> tests);
    }
}
