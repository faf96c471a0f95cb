/*
 * Checks that reading a pick-list folder lists only the files whose names match a known target,
 * that importing a chosen list replaces its contents, and that a file gone by import time is
 * reported instead of imported.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = System.IO.File;

namespace Lordevan.Tests.Import
{
    public class PickListImportTests : TempFolderTests
    {
        [Fact]
        public void PickListFolderReplacesTheChosenLists()
        {
            // Lines with a code and text, a text-only line, a blank line and a duplicate. The
            // expected result shows the blank line and the duplicate dropped, and a missing code
            // kept as empty.
            File.WriteAllText(Path.Combine(Folder, "Facility.txt"), "N1\tNorth clinic\nSouth clinic\n\nSouth clinic\n");
            File.WriteAllText(Path.Combine(Folder, "screener.txt"), "Anna\n");
            File.WriteAllText(Path.Combine(Folder, "Sex.txt"), "M\tMale\n");
            File.WriteAllText(Path.Combine(Folder, "Notes.txt"), "x\n");
            var facilities = List(new Facility { Text = "Old" });
            var screeners = List<Screener>();
            var pickListService = new PickListService();
            var importService = new PickListImportService(screeners, facilities, List<PhysicianDescription>(), List<InsuranceDescription>(), List<NurseryTypeDescription>(), List<RaceDescription>());

            pickListService.ReadDirectory(Folder);
            pickListService.AreAllSelected = true;
            // Deleted after the folder is read, so the screener list is still offered but its
            // import fails.
            File.Delete(Path.Combine(Folder, "screener.txt"));
            var results = pickListService.PickLists.Where(p => p.IsSelected).Select(importService.Import).ToList();

            // Only Facility and the lower-case screener file are recognised. Sex and Notes are not
            // listed.
            Assert.Equal(new[] { PickListTarget.Facility, PickListTarget.Screener }, pickListService.PickLists.Select(p => p.Target));
            Assert.Equal(2, results[0].ImportedCount);
            // The previous "Old" entry is replaced, not kept alongside the imported ones.
            Assert.Equal(new[] { "N1 North clinic", " South clinic" }, facilities.Items.Select(f => $"{f.Code} {f.Text}"));
            Assert.NotNull(results[1].ErrorMessage);
            // The failed import leaves the screener list empty.
            Assert.Empty(screeners.Items);
        }
    }
}
