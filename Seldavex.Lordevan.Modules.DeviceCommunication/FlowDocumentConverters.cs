/*
 * Builds the printable patient-import summary from a batch of ImportResult records.
 * ToImportSummary tallies the results by PatientImportStatus into an ImportSummary and takes the
 * device details from the first result. ToImportSummaryFlowDocument lays out a FlowDocument from
 * data templates in a print-template resource dictionary: a heading, the device-and-transfer
 * summary, and a list of every result whose status is not Valid. The template and font
 * dictionaries are static, so they are created once and shared by every call.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Translations.Properties;
using DRATELIO.Common.WpfPrinting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    /// <summary>
    /// Plain data holder handed to ImportSummaryTemplate; ToImportSummary fills every property.
    /// </summary>
    internal class ImportSummary
    {
        public string DeviceName { get; set; }

        public string DeviceSerialNumber { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public int NewCount { get; set; }

        public int UpdatedCount { get; set; }

        public int MergedCount { get; set; }

        public int SkippedCount { get; set; }

        /// <summary>
        /// Counts results with Error status or a failed export, so a New result whose export failed
        /// counts both here and in NewCount.
        /// </summary>
        public int ErrorCount { get; set; }

        /// <summary>
        /// Sum of TestImportCount across all results, not a count of results.
        /// </summary>
        public int TotalTestsTransferredCount { get; set; }

        public int TotalUnassignedTestsTransferredCount { get; set; }
    }

    internal static class FlowDocumentConverters
    {
        //The ResourceDictionary object will be used to access templates by their keys, e.g. PrintTemplates["HeadingTemplate"]
        private static readonly ResourceDictionary PrintTemplates = new ResourceDictionary
        {
            Source = new Uri("/Seldavex.Lordevan.Modules.DeviceCommunication;component/Templates/PrintTemplates.xaml", UriKind.RelativeOrAbsolute)
        };

        private static readonly ResourceDictionary FontDictionary = new ResourceDictionary
        {
            //using a full Source more robust, uses the actual DLL MaterialDesign and its internal path
            //Using a DynamicResource would be the ideal way of using MaterialDesignFonts, but when using the Documents object with a template
            //The resource is not included at runtime. With a ResourceDictionary the Get MaterialDesing font is compatible with the printer job.            
            Source = new Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme.Font.xaml", UriKind.RelativeOrAbsolute)
        };

        /// <summary>
        /// Because of the as cast, this is null if the FooterTemplate entry is missing or is not a
        /// DataTemplate.
        /// </summary>
        public static DataTemplate FooterTemplate => PrintTemplates["FooterTemplate"] as DataTemplate;
        /// <summary>
        /// Each read builds a new Renderable, so callers never share one instance.
        /// </summary>
        public static Renderable Footer => new Renderable
        {
            Template = FooterTemplate
        };

        public static FlowDocument ToImportSummaryFlowDocument(this IEnumerable<ImportResult> importResults)
        {
            // A lazy sequence is turned into a list once, because the results are enumerated
            // several times below: for the summary counts, the Any check and the Where filter.
            var results =
                importResults as IList<ImportResult> ?? importResults.ToList();

            var flowDocument = new FlowDocument()
                .Initialize(FontDictionary["MaterialDesignFont"] as FontFamily)
                .AddBlock(PrintTemplates["HeadingTemplate"] as DataTemplate,
                    Strings.Printout_PatientImportSummary_Title)
                .AddBlock(PrintTemplates["SubHeadingTemplate"] as DataTemplate,
                    Strings.Printout_PatientImportSummary_DeviceAndTransferSubHeading)
                .AddBlock(PrintTemplates["ImportSummaryTemplate"] as DataTemplate,
                    results.ToImportSummary());

            // The patient-records sub-heading and one block per non-Valid result are added only
            // when at least one such result exists; an all-Valid or empty batch prints just the
            // heading and summary.
            if (results.Any(result => result.Status != PatientImportStatus.Valid))
            {
                flowDocument.AddBlock(PrintTemplates["SubHeadingTemplate"] as DataTemplate,
                        Strings.Printout_PatientImportSummary_PatientRecordsSubHeading)
                    .AddBlocks(PrintTemplates["ImportResultItemDataTemplate"] as DataTemplate, results.Where(result => result.Status != PatientImportStatus.Valid));
            }

            return flowDocument;
        }

        public static ImportSummary ToImportSummary(this IEnumerable<ImportResult> importResults)
        {
            var results = importResults as IList<ImportResult> ?? importResults.ToList();

            // Device name, serial and firmware come from the first result only; an empty batch
            // yields empty strings and zero counts.
            var firstResult = results.FirstOrDefault();

            // For example, statuses New, New, Skipped, Error with TestImportCount 3, 1, 0, 0 give
            // NewCount 2, SkippedCount 1, ErrorCount 1 and TotalTestsTransferredCount 4. Valid
            // results add to no status count, only to the test sums.
            return new ImportSummary
            {
                NewCount = results.Count(result => result.Status == PatientImportStatus.New),
                UpdatedCount = results.Count(result => result.Status == PatientImportStatus.Updated),
                MergedCount = results.Count(result=> result.Status == PatientImportStatus.Merged),
                SkippedCount = results.Count(result => result.Status == PatientImportStatus.Skipped),
                TotalTestsTransferredCount = results.Sum(result => result.TestImportCount),
                TotalUnassignedTestsTransferredCount = results.Sum(result => result.UnassignedTestImportCount),
                ErrorCount = results.Count(result => result.Status == PatientImportStatus.Error || result.DidExportFail),
                DeviceName = firstResult?.DeviceName ?? string.Empty,
                DeviceSerialNumber = firstResult?.DeviceSerial ?? string.Empty,
                DeviceFirmwareVersion = firstResult?.DeviceFirmware ?? string.Empty
            };
        }
    }
}
