using System;
using System.IO;
using System.Linq;
using IA.Database.AtlasDatabase;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Lordevan.Tests.Import
{
    /// <summary>
    /// Base of the tests on the patient store, each on its own Atlas stand-in file.
    /// </summary>
    [Xunit.Collection("Atlas store file")]
    public abstract class StoreTests : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        protected readonly PatientDataStore Store;

        protected StoreTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", Path.Combine(Folder, "Atlas.xml"));
            AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
            var adapter = AtlasDatabase.Adapter;
            Store = new PatientDataStore(new PatientRepository(adapter), new SessionRepository(adapter), new AuditLogService(new DbLog(adapter), adapter));
        }

        public void Dispose() => Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", null);

        protected static PatientRecord Patient(string patientId, string lastName, string firstName, params Test[] tests) => new PatientRecord
        {
            PatientId = patientId,
            LastName = lastName,
            FirstName = firstName,
            Gender = Gender.Female,
            BirthDate = new DateTime(2024, 3, 1),
            Tests = tests.ToList()
        };

        protected static Test Test(int day, EarSide side = EarSide.Left) => new Test
        {
            Date = new DateTime(2024, 3, day, 10, 30, 0), Method = TestMethod.TEOAE, Side = side, Screener = "Anna", Facility = "North", RawData = new byte[] { 1, 2 }
        };

        protected PatientRecord Stored(string patientId) => Store.Read(Store.Query(patientId)[0].Id);
    }
}
