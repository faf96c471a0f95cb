using System;
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    /// <summary>
    /// A test as the patient screen lists it: a test of one ear, or the tests of both ears taken
    /// together.
    /// </summary>
    public interface ITestWrapper
    {
        TestMethod Method { get; }

        DateTime Date { get; }

        /// <summary>
        /// The wrapped tests, left first.
        /// </summary>
        IEnumerable<Test> Tests { get; }

        TestDetails ToTestDetails(TestDataParserService testDataParserService);
    }
}
