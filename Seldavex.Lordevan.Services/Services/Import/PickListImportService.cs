/*
 * Each supported target maps to an importer that rebuilds the whole list from the file's parsed
 * lines. Import reads and parses the file, runs the importer, and reports either the count or the
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Replaces a configuration list by the entries of a pick-list file: one entry per line, as
    /// its text or as code and text separated by a tab.
    /// </summary>
    public class PickListImportService
    {
        private readonly Dictionary<PickListTarget, Action<List<string[]>>> importers;

        public PickListImportService(
            ListService<Screener> screeners,
            ListService<Facility> facilities,
            ListService<PhysicianDescription> physicians,
            ListService<InsuranceDescription> insurances,
            ListService<NurseryTypeDescription> nurseryTypes,
            ListService<RaceDescription> races)
        {
            importers = new Dictionary<PickListTarget, Action<List<string[]>>>
            {
                { PickListTarget.Screener, lines => screeners.OverWrite(lines.Select(l => new Screener { Code = Code(l), Id = l.Last(), IsActive = true }).ToList()) },
                { PickListTarget.Facility, lines => Import(facilities, lines) },
                { PickListTarget.Physician, lines => Import(physicians, lines) },
                { PickListTarget.Insurance, lines => Import(insurances, lines) },
                { PickListTarget.NurseryType, lines => Import(nurseryTypes, lines) },
                { PickListTarget.Races, lines => Import(races, lines) }
            };
        }

        /// <summary>
        /// Targets lists the same six targets that the importer map has; it is static, so callers
        /// can check before building the service.
        /// </summary>
        public static bool CanImport(PickListTarget target) => Targets.Contains(target);

        private static readonly PickListTarget[] Targets =
        {
            PickListTarget.Screener, PickListTarget.Facility, PickListTarget.Physician, PickListTarget.Insurance, PickListTarget.NurseryType, PickListTarget.Races
        };

        public PickListImportResult Import(PickList pickList)
        {
            var result = new PickListImportResult { Target = pickList.Target };
            try
            {
                // Blank lines are dropped and exact duplicate lines are removed before splitting,
                // so lines that differ only in surrounding spaces both stay.
                var lines = System.IO.File.ReadAllLines(pickList.FileName)
                    .Where(line => !string.IsNullOrWhiteSpace(line))
                    .Distinct()
                    .Select(line => line.Split('\t').Select(part => part.Trim()).ToArray())
                    .ToList();
                // An unsupported target throws KeyNotFoundException here, and that ends up as the
                // error message.
                importers[pickList.Target](lines);
                // For example, the lines "A", "", "A" and "01<tab>B" give 2 entries.
                result.ImportedCount = lines.Count;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// "01&lt;tab&gt;Smith" gives code 01 and text Smith; "Smith" alone gives no code. With
        /// three parts, the first is the code, the last is the text, and the middle one is unused.
        /// </summary>
        private static string Code(string[] line) => line.Length > 1 ? line[0] : null;

        private static void Import<T>(ListService<T> listService, List<string[]> lines) where T : CodeTextBase, new()
            => listService.OverWrite(lines.Select(line => new T { Code = Code(line), Text = line.Last() }).ToList());
    }
}
