/*
 * Holds a report's header text, format and logo for binding. Text and format live in one Data
 * object that is restored at construction and written back whole after each setter. A failed write
 * is only logged, and change notification is raised either way, so the UI shows the new value even
 * if it wasn't saved. The logo lives in the bitmap file, and this service only announces its
 * changes. Header pairs the service as content with a template from the assembly's print templates
 * resource dictionary.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using DRATELIO.Common.WpfPrinting;
using log4net;
using Prism.Mvvm;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// Keeps header text and format in the stored <see cref="Data" /> and the logo in the
    /// <see cref="IBitmapFile" />.
    /// </summary>
    public class ReportConfigurationService : BindableBase, IReportConfigurationService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportConfigurationService));

        private readonly IPersistent<Data> persistent;
        private readonly IBitmapFile logo;
        private readonly Data data;

        public ReportConfigurationService(IPersistent<Data> persistent, IBitmapFile logo)
        {
            this.persistent = persistent;
            this.logo = logo;
            try
            {
                // A null restore result and a failed restore both start from empty Data, so
                // missing settings don't stop construction.
                data = persistent.Restore() ?? new Data();
            }
            catch (PersistentFailedException)
            {
                data = new Data();
            }
        }

        public Renderable Header => new Renderable { Content = this, Template = Templates.Header };

        public string HeaderText
        {
            get => data.Header;
            set
            {
                data.Header = value;
                Store(nameof(HeaderText));
            }
        }

        public BitmapImage Logo => logo.BitmapImage;

        public ReportFormat ReportFormat
        {
            get => data.ReportFormat;
            set
            {
                data.ReportFormat = value;
                Store(nameof(ReportFormat));
            }
        }

        public void LoadLogoFromFile(string fileName)
        {
            logo.Update(fileName);
            // Raised after the update so bindings read Logo again from the bitmap file.
            OnPropertyChanged(nameof(Logo));
        }

        public void DeleteLogo()
        {
            logo.Delete();
            OnPropertyChanged(nameof(Logo));
        }

        private void Store(string propertyName)
        {
            try
            {
                persistent.Store(data);
            }
            catch (PersistentFailedException e)
            {
                Log.Error(e);
            }

            OnPropertyChanged(propertyName);
        }

        public class Data
        {
            public string Header { get; set; }

            public ReportFormat ReportFormat { get; set; }
        }

        private static class Templates
        {
            /// <summary>
            /// Static, so the dictionary is loaded once for the type and shared by every Header
            /// read.
            /// </summary>
            private static readonly ResourceDictionary PrintTemplates = new ResourceDictionary
            {
                Source = new Uri("/Seldavex.Lordevan.Services.Print;component/Templates/PrintTemplates.xaml", UriKind.Relative)
            };

            public static DataTemplate Header => PrintTemplates["ReportHeaderTemplate"] as DataTemplate;
        }
    }
}
