using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IA.Atlas.Adapter;
using IA.Database.AtlasDatabase;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Unassigned;
using Xunit;

namespace Lordevan.Tests.Services
{
    /// <summary>
    /// The patient and test services over the host platform stand-in, built as 003's Bootstrapper
    /// registers them, each test on its own store file.
    /// </summary>
    [Collection("Atlas store file")]
    public class PatientAndTestServicesTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly IAtlasAdapter adapter;
        private readonly PatientDataStore store;
        private readonly PatientListService listService;
        private readonly PatientRecordService recordService;
        private readonly TestService testService;
        private readonly TestListService testListService;

        public PatientAndTestServicesTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", Path.Combine(folder, "Atlas.xml"));
            AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
            adapter = AtlasDatabase.Adapter;
            var patients = new PatientRepository(adapter);
            var sessions = new SessionRepository(adapter);
            store = new PatientDataStore(patients, sessions, new AuditLogService(new DbLog(adapter), adapter));
            listService = new PatientListService(new PatientQuery(patients, adapter), new PatientFiltering());
            recordService = new PatientRecordService(store, listService);
            testService = new TestService(store, recordService);
            testListService = new TestListService(new TestQuery(patients, sessions), store, new TestDataParserService(new IDataParser[0]));
        }

        public void Dispose() => Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", null);

        private PatientRecord Create(string patientId, string firstName = "Ann", params Test[] tests)
        {
            var patient = new PatientRecord { PatientId = patientId, FirstName = firstName, LastName = "Doe", BirthDate = new DateTime(2024, 3, 1) };
            patient.Tests.AddRange(tests);
            store.Create(patient, false);
            return patient;
        }

        private static Test NewTest(int day, EarSide side = EarSide.Left, bool isIncomplete = false, bool isExported = false) => new Test
        {
            Date = new DateTime(2024, 3, day, 9, 0, 0), Method = TestMethod.DPOAE, Side = side, Screener = "A",
            IsIncomplete = isIncomplete, IsExported = isExported, RawData = new[] { (byte)side }
        };

        /// <summary>
        /// Waits for the list's own update after a change of the sort order.
        /// </summary>
        private static void Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                }

                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        [Fact]
        public async Task TheListIsLoadedByPageInSortOrderKeepingPinnedPatientsAndTheSelection()
        {
            for (var i = 0; i <= PatientListService.PageSize; i++)
            {
                Create($"P-{i:00}", $"N{PatientListService.PageSize - i:00}");
            }

            await listService.RefreshAsync();
            Assert.Equal((PatientListService.PageSize, "P-50"), (listService.PatientOverviews.Count, listService.PatientOverviews[0].PatientId));
            await listService.LoadMoreAsync();
            Assert.Equal("P-00", listService.PatientOverviews.Last().PatientId);

            listService.Filtering.SortProperty = SortProperty.PatientId;
            Eventually(() => listService.PatientOverviews[0].PatientId == "P-00" && listService.PatientOverviews.Count == 51);

            store.SetPinnedPatient(listService.PatientOverviews[30].Id);
            listService.PatientOverviews[5].IsSelected = true;
            await listService.UpdatePatientsAsync();
            Assert.Equal("P-30", listService.PatientOverviews[0].PatientId);
            Assert.Equal((1, true, "P-05"), (listService.NumberOfSelectedOverviews, listService.AreAnySelected, listService.PatientOverviews.Single(p => p.IsSelected).PatientId));

            await listService.RefreshAsync();
            Assert.False(listService.AreAnySelected);
        }

        [Fact]
        public async Task EditingWithAMissingMandatoryFieldStoresNothingUntilItIsFilled()
        {
            var fieldList = new PatientFieldListService(new SettingsRepository<List<PatientField>>(adapter, "PatientFieldList"),
                new PatientFieldsService(new SettingsRepository<PatientFields>(adapter, "PatientFields")));
            var detailFields = new PatientDetailFieldListService(new SettingsRepository<List<PatientDetailField>>(adapter, "PatientDetailFields"), fieldList);
            detailFields.Items.Single(f => f.Field == PatientDetailFieldEnum.FirstName).IsMandatory = true;
            var id = Create("P-1", firstName: "").Id;
            Create("P-2");
            bool HasErrors() => detailFields.IsMandatory(PatientDetailFieldEnum.FirstName) && string.IsNullOrEmpty(recordService.EditingPatientRecord.FirstName);

            await recordService.SelectAndEditPatientAsync(id, true);
            Assert.True(recordService.IsEditing && EditModeService.Instance.IsEditing && EditModeService.Instance.HighlightMissingFieldValue);
            Assert.Equal(PatientIdUpdateStatus.Duplicate, recordService.SetEditingPatientPatientId("P-2"));
            Assert.Equal(PatientIdUpdateStatus.Ok, recordService.SetEditingPatientPatientId("P-3"));
            recordService.EditingPatientRecord.LastName = "Roe";
            await recordService.SaveChangesAsync(HasErrors());
            Assert.Equal(("P-1", "Doe"), (store.Read(id).PatientId, store.Read(id).LastName));
            Assert.True(recordService.IsEditing);
            Assert.Equal("Roe", recordService.EditingPatientRecord.LastName);

            recordService.EditingPatientRecord.FirstName = "Ann";
            await recordService.SaveChangesAsync(HasErrors());
            Assert.Equal(("P-3", "Roe", "Ann"), (store.Read(id).PatientId, store.Read(id).LastName, store.Read(id).FirstName));
            Assert.False(recordService.IsEditing || EditModeService.Instance.IsEditing);
            Assert.Equal(("P-3", null), (recordService.SelectedPatientRecord.PatientId, recordService.EditingPatientRecord));
        }

        [Fact]
        public async Task DeletingTheSelectedPatientRemovesItFromStoreAndList()
        {
            var id = Create("P-1").Id;
            Create("P-2");
            await listService.RefreshAsync();
            recordService.SelectedOverview = listService.PatientOverviews.Single(p => p.Id == id);
            Assert.Equal("P-1", recordService.SelectedPatientRecord.PatientId);

            await recordService.DeleteSelectedPatientAsync();
            Assert.Null(store.Read(id));
            Assert.Equal(("P-2", null, null), (listService.PatientOverviews.Single().PatientId, recordService.SelectedOverview, recordService.SelectedPatientRecord));
        }

        [Fact]
        public void TheSearchFindsTheTestsOfTheDateRangeWithoutTheExcludedOnes()
        {
            Create("P-1", "Ann", NewTest(1), NewTest(2, isIncomplete: true), NewTest(3, isExported: true), NewTest(10));

            testListService.Search(new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), SortExportProperty.Date, false, false);
            Assert.Equal(new[] { 3, 2, 1 }, testListService.Tests.Select(t => t.Date.Day));
            Assert.Equal(3, testListService.MatchingTestsCount);
            Assert.All(testListService.GetTests(0), t => Assert.Equal("P-1", t.PatientRecord.PatientId));
            testListService.Search(new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), SortExportProperty.Date, true, false);
            Assert.Equal(new[] { 3, 1 }, testListService.Tests.Select(t => t.Date.Day));
            testListService.Search(null, null, SortExportProperty.Date, false, true);
            Assert.Equal(new[] { 10, 2, 1 }, testListService.Tests.Select(t => t.Date.Day));
            Assert.Equal(4, testListService.GetTotalTestCount());
        }

        [Fact]
        public async Task TheSidesOfADualTestAreSwappedAndSaved()
        {
            var id = Create("P-1", "Ann", NewTest(1, EarSide.Left), NewTest(1, EarSide.Right)).Id;
            await recordService.SelectPatientAsync(id);
            var original = Assert.IsType<DualTestWrapper>(testService.TestWrappers.Single());
            testService.SelectedTest = original;

            var edited = new DualTestWrapper(original.LeftTest.DeepCopy(), original.RightTest.DeepCopy());
            edited.LeftTest.Screener = "B";
            edited.TransferChangesFromLeftToRight().SwapSides();
            testService.SaveChanges(testService.SelectedTest, edited);

            var stored = store.Read(id).Tests;
            Assert.Equal((EarSide.Right, "B"), (stored.Single(t => t.RawData[0] == (byte)EarSide.Left).Side, stored.Single(t => t.RawData[0] == (byte)EarSide.Left).Screener));
            Assert.Equal((EarSide.Left, "B"), (stored.Single(t => t.RawData[0] == (byte)EarSide.Right).Side, stored.Single(t => t.RawData[0] == (byte)EarSide.Right).Screener));
            Assert.Same(edited, testService.SelectedTest);
        }

        [Fact]
        public async Task DeletingOneEarOfADualTestKeepsTheOtherAndALaterSaveOfTheDeletedTestFails()
        {
            var id = Create("P-1", "Ann", NewTest(1, EarSide.Left), NewTest(1, EarSide.Right), NewTest(2)).Id;
            await recordService.SelectPatientAsync(id);
            var dual = testService.TestWrappers.OfType<DualTestWrapper>().Single();

            testService.Delete(dual, true, false);
            Assert.Equal(EarSide.Right, Assert.IsType<SingleTestWrapper>(testService.SelectedTest).Test.Side);
            Assert.Equal(new[] { EarSide.Right, EarSide.Left }, store.Read(id).Tests.Select(t => t.Side));
            Assert.Throws<ArgumentNullException>(() => testService.SaveChanges(dual, dual));

            testService.Delete((SingleTestWrapper)testService.SelectedTest);
            Assert.Null(testService.SelectedTest);
            Assert.Equal(2, store.Read(id).Tests.Single().Date.Day);
        }

        [Fact]
        public void UnassignedTestsAreAppendedToAPatientAndLeaveTheUnassignedStore()
        {
            var file = Path.Combine(folder, "Unassigned.db");
            var unassigned = new UnassignedTestsDataStore(file);
            var changes = 0;
            unassigned.DataChanged += (_, __) => changes++;
            unassigned.Add(new[] { NewTest(1), NewTest(2) });
            var id = Create("P-1").Id;

            var selected = new UnassignedTestsDataStore(file).RestoreAll().Where(t => t.Date.Day == 1).ToList();
            store.AppendTests(id, selected, false, false);
            unassigned.Remove(selected);

            Assert.Equal(selected.Single().Guid, store.Read(id).Tests.Single().Guid);
            Assert.Equal(2, unassigned.RestoreAll().Single().Date.Day);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AnAccountWithoutTheDeleteRightMayEditButNotDeleteNorAdminister()
        {
            new AccountCreatorService(new PermissionsRepository(adapter)).CreateOrResetPermissions();
            var user = adapter.CurrentUser;
            user.PermissionGroup = PermissionsRepository.UsersGroup;
            adapter.UpdateUser(user);

            var verifier = new AccountVerifierService(AtlasDatabase.Permissions);
            Assert.Equal((true, true, true), (verifier.CanCreatePatient, verifier.CanEditTests, verifier.CanAccessTestsSegment));
            Assert.Equal((false, false, false), (verifier.CanDeletePatients, verifier.CanDeleteTests, verifier.CanAccessAdministrationSegment));
        }
    }
}
