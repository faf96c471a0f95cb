/*
 * Gathers every stored test across all patients: each patient from ReadAll is paired with its
 * tests from the session repository, and each test is pointed back at that patient's record. Tests
 * come grouped by patient in ReadAll's order and oldest first within each patient.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Atlas.Sql
{
    public interface ITestQuery
    {
        /// <summary>
        /// Every stored test, each with its patient (whose own test list stays empty).
        /// </summary>
        List<Test> Query();
    }

    public class TestQuery : ITestQuery
    {
        private readonly IPatientRepository patientRepository;
        private readonly ISessionRepository sessionRepository;

        public TestQuery(IPatientRepository patientRepository, ISessionRepository sessionRepository)
        {
            this.patientRepository = patientRepository;
            this.sessionRepository = sessionRepository;
        }

        public List<Test> Query()
        {
            return patientRepository.ReadAll().SelectMany(patientRecord =>
            {
                // One session read per patient, so no patients means an empty result.
                var tests = sessionRepository.Read(patientRecord.Id);
                tests.ForEach(test => test.PatientRecord = patientRecord);
                return tests;
            }).ToList();
        }
    }
}
