/*
 * Builds printable content for patient lists and per-patient screening reports and hands it to the
 * shared printing service's document. Each public method builds one or more Content items. Each
 * item has a header from the report configuration service, a FlowDocument made from data templates
 * in the static print-template dictionary, and a footer. The content is passed to the document
 * through SetContent, and then the document title is set. The two resource dictionaries are
 * static, so every instance and every print call looks up the same loaded templates and font.
 */
namespace Seldavex.Lordevan.Modules.Patients
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Services.Patients.Extensions;
    using Seldavex.Lordevan.Services.Print;
    using Seldavex.Lordevan.Services.TestsParsing;
    using Seldavex.Lordevan.Translations.Properties;

    using DRATELIO.Common.WpfPrinting;

    /// <summary>
    /// Implementation of Print Report functionality.
    /// </summary>
    internal class ReportService
    {
        /// <summary>
        /// A cache of templates to be used in Prints.
        /// </summary>
        private static readonly ResourceDictionary PrintTemplates = new ResourceDictionary
        {
            Source = new Uri("/Seldavex.Lordevan.Services.Print;component/Templates/PrintTemplates.xaml", UriKind.RelativeOrAbsolute)
        };

        /// <summary>
        /// Holds the entry under the key MaterialDesignFont, which both list and report documents
        /// use; if that entry is missing or not a FontFamily, the as cast passes null to
        /// Initialize.
        /// </summary>
        private static readonly ResourceDictionary FontDictionary = new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme.Font.xaml", UriKind.RelativeOrAbsolute)
        };

        /// <summary>
        /// Reference to the <see cref="IPrintingService" />.
        /// </summary>
        private readonly IPrintingService printService;

        /// <summary>
        /// Reference to the <see cref="IReportConfigurationService" />.
        /// </summary>
        private readonly IReportConfigurationService reportConfigurationService;

        /// <summary>
        /// Reference to the <see cref="TestDataParserService" />.
        /// </summary>
        private readonly TestDataParserService testDataParserService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportService" /> class.
        /// </summary>
        /// <param name="printService">
        /// Shared <see cref="IPrintingService" />.
        /// </param>
        /// <param name="reportConfigurationService">
        /// Reference to the <see cref="IReportConfigurationService" />.
        /// </param>
        /// <param name="testDataParserService">
        /// Reference to the <see cref="TestDataParserService" />.
        /// </param>
        public ReportService(
            IPrintingService printService,
            IReportConfigurationService reportConfigurationService,
            TestDataParserService testDataParserService)
        {
            // The dependencies are stored without checks, so a null argument only surfaces when a
            // print method first uses it.
            this.printService = printService;
            this.reportConfigurationService = reportConfigurationService;
            this.testDataParserService = testDataParserService;
        }

        /// <summary>
        /// Triggers print dialog for patients.
        /// </summary>
        /// <param name="patients">
        /// Patients to print.
        /// </param>
        public void PrintPatientList(IEnumerable<IPatientOverview> patients)
        {
            // All patients go into a single Content; CreateFooter is called without a patient, so
            // the list gets the generic footer template rather than a per-patient one.
            var content = new Content
            {
                Header = this.reportConfigurationService.Header,
                Blocks = this.CreateListContent(patients),
                Footer = this.CreateFooter()
            };

            // The single content is wrapped in a one-element array because SetContent takes a
            // sequence, the same way PrintReports passes one item per patient.
            this.printService.Document.SetContent(new[] { content });

            this.printService.Document.Title = Strings.Patients_PrintDocumentTitle_PatientList;
        }

        /// <summary>
        /// The document holds a heading, then a column header block, then one item block per
        /// patient; an empty sequence still yields the heading and header.
        /// </summary>
        private FlowDocument CreateListContent(IEnumerable<IPatientOverview> patients)
        {
            return new FlowDocument()
                .Initialize(FontDictionary["MaterialDesignFont"] as FontFamily)
                .AddBlock(
                    PrintTemplates["HeadingTemplate"] as DataTemplate,
                    Strings.Patients_Print_PatientListTitle)
                .AddBlock(
                    PrintTemplates["PatientListHeaderTemplate"] as DataTemplate)
                .AddBlocks(
                    PrintTemplates["PatientListItemTemplate"] as DataTemplate,
                    patients);
        }

        /// <summary>
        /// Triggers print dialog for reports.
        /// </summary>
        /// <param name="patients">
        /// Patients to print.
        /// </param>
        /// <param name="useLatestTests">
        /// If true, use only the latest test results, otherwise use all results.
        /// </param>
        /// <param name="useLatestTestsWhenNothingSelected">
        /// If true, even when UseLatestTests is false, if nothing was selected, the latest test will be used.
        /// </param>
        public void PrintReports(
            IEnumerable<PatientRecord> patients,
            bool useLatestTests,
            bool useLatestTestsWhenNothingSelected = false)
        {
            // ToList builds every patient's report here, once, before the document receives it; an
            // empty patient sequence gives an empty list.
            var content = patients
                .Select(patient => this.CreateReport(patient, useLatestTests, useLatestTestsWhenNothingSelected))
                .ToList();

            this.printService.Document.SetContent(content);

            this.printService.Document.Title = Strings.Patients_PrintDocumentTitle_PatientReports;
        }

        private Content CreateReport(
            PatientRecord patient,
            bool useLatestTests,
            bool useLatestTestsWhenNothingSelected = false)
        {
            // useLatestTests overrides any selection. For example, with useLatestTests false and
            // no test marked IsSelected, the fallback flag set to true picks LatestTests(). With
            // the flag false, the Where clause returns nothing and the report has no test blocks.
            var selectedTests =
                useLatestTests ||
                (!patient.Tests.Any(model => model.IsSelected)
                 && useLatestTestsWhenNothingSelected)
                    ? patient.LatestTests()
                    : patient.Tests.Where(model => model.IsSelected);

            // Only ReportFormat.Basic selects the basic layout; every other format value gets the
            // detailed layout.
            FlowDocument blocks =
                this.reportConfigurationService.ReportFormat == ReportFormat.Basic
                    ? this.CreateBasicContent(patient, selectedTests)
                    : this.CreateDetailedContent(patient, selectedTests);

            // Passing the patient to CreateFooter selects the patient footer template, so each
            // report page identifies its patient.
            return new Content
            {
                Header = this.reportConfigurationService.Header,
                Blocks = blocks,
                Footer = this.CreateFooter(patient)
            };
        }

        private FlowDocument CreateDetailedContent(PatientRecord patient, IEnumerable<Test> selectedTests)
        {
            // Each test is paired with details parsed by the parser service, and the detailed
            // template binds to that wrapper. ToList runs the parsing once here rather than each
            // time the sequence is enumerated.
            return this.PrepareContent(patient)
                .AddBlocks(
                    PrintTemplates["TestDetailedTemplate"] as DataTemplate,
                    selectedTests
                        .Select(test => new TestWrapper
                        {
                            Test = test,
                            Details = test.ToTestDetails(this.testDataParserService)
                        })
                        .ToList());
        }

        private FlowDocument CreateBasicContent(PatientRecord patient, IEnumerable<Test> selectedTests)
        {
            // The basic template binds to the Test objects directly, with no parsed details.
            return this.PrepareContent(patient)
                .AddBlocks(
                    PrintTemplates["TestBasicTemplate"] as DataTemplate,
                    selectedTests);
        }

        private FlowDocument PrepareContent(PatientRecord patient)
        {
            // This builds the prefix shared by both report layouts: the report title, the patient
            // information subheading and block, and the screening results subheading. Test blocks
            // are appended after it by the caller.
            return new FlowDocument()
                .Initialize(FontDictionary["MaterialDesignFont"] as FontFamily)
                .AddBlock(
                    PrintTemplates["HeadingTemplate"] as DataTemplate,
                    Strings.Patients_Print_ReportTitle)
                .AddBlock(
                    PrintTemplates["SubHeadingTemplate"] as DataTemplate,
                    Strings.Patients_Print_PatientInformationHeading)
                .AddBlock(
                    PrintTemplates["PatientInformationTemplate"] as DataTemplate,
                    patient)
                .AddBlock(
                    PrintTemplates["SubHeadingTemplate"] as DataTemplate,
                    Strings.Patients_Print_ScreeningResultsHeading);
        }

        /// <summary>
        /// With the default null, the footer has only the generic template and no content.
        /// Otherwise a PatientPrintFooter wrapping the patient is bound to the patient footer
        /// template.
        /// </summary>
        private Renderable CreateFooter(IPatientOverview patient = null)
        {
            if (patient == null)
            {
                return new Renderable
                {
                    Template = PrintTemplates["FooterTemplate"] as DataTemplate
                };
            }

            return new Renderable
            {
                Content = new PatientPrintFooter
                {
                    Patient = patient
                },
                Template = PrintTemplates["PatientFooterTemplate"] as DataTemplate
            };
        }
    }
}
