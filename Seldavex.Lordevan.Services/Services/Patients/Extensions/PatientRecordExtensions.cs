using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Patients.Extensions
{
    public static class PatientRecordExtensions
    {
        /// <summary>
        /// The most recent test of each method on each ear, oldest first.
        /// </summary>
        public static IEnumerable<Test> LatestTests(this PatientRecord patientRecord)
        {
            return patientRecord.Tests
                .GroupBy(test => new { test.Method, test.Side })
                .Select(tests => tests.OrderBy(test => test.Date).Last())
                .OrderBy(test => test.Date)
                .ToList();
        }
    }
}
