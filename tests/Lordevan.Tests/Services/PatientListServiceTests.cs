/*
 * Drives PatientListService over a PatientQuery on the test's store. It loads one page, then the
 * rest, and re-sorts by itself when the filtering's sort property changes. A selection survives
 * UpdatePatientsAsync but not RefreshAsync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients;
using Xunit;

namespace Lordevan.Tests.Services
{
    /// <summary>
    /// The patient list over the host platform stand-in, built as the Bootstrapper registers it.
    /// </summary>
    public class PatientListServiceTests : StoreTests
    {
        private readonly PatientListService listService;

        public PatientListServiceTests()
        {
            listService = new PatientListService(new PatientQuery(new PatientRepository(Adapter), Adapter), new PatientFiltering());
        }

        private void Create(string patientId, string firstName) => Store.Create(Patient(patientId, "Doe", firstName), false);

        /// <summary>
        /// Waits for the list's own update after a change of the sort order.
        /// </summary>
        private static void Eventually(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart, which is about five seconds. While the list is
            // empty or being rebuilt, indexing it throws ArgumentOutOfRangeException, which counts
            // as not yet.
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

            // This last check runs unguarded, so a timeout fails with false or with the indexing
            // exception.
            Assert.True(condition());
        }

        [Fact]
        public async Task TheListIsLoadedByPageInSortOrderKeepingTheSelectionUntilRefreshed()
        {
            // Creates PageSize + 1 patients, one more than a page. First names run opposite to
            // IDs: P-00 gets the highest number. Every last name is Doe, so name order reverses ID
            // order.
            for (var i = 0; i <= PatientListService.PageSize; i++)
            {
                Create($"P-{i:00}", $"N{PatientListService.PageSize - i:00}");
            }

            await listService.RefreshAsync();
            // The literals P-50 and 51 assume PageSize is 50. The first page stops short of P-00,
            // which LoadMoreAsync brings.
            Assert.Equal((PatientListService.PageSize, "P-50"), (listService.PatientOverviews.Count, listService.PatientOverviews[0].PatientId));
            await listService.LoadMoreAsync();
            Assert.Equal("P-00", listService.PatientOverviews.Last().PatientId);

            listService.Filtering.SortProperty = SortProperty.PatientId;
            // The re-sorted list is expected to hold all 51 loaded patients, not just one page.
            Eventually(() => listService.PatientOverviews[0].PatientId == "P-00" && listService.PatientOverviews.Count == 51);

            listService.PatientOverviews[5].IsSelected = true;
            await listService.UpdatePatientsAsync();
            Assert.Equal((1, true, "P-05"), (listService.NumberOfSelectedOverviews, listService.AreAnySelected, listService.PatientOverviews.Single(p => p.IsSelected).PatientId));

            await listService.RefreshAsync();
            Assert.False(listService.AreAnySelected);
        }
    }
}
