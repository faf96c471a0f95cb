using System.ComponentModel;
using System.Windows.Media.Imaging;
using DRATELIO.Common.WpfPrinting;

namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// The report settings of the Print tab: header text, logo and format.
    /// </summary>
    public interface IReportConfigurationService : INotifyPropertyChanged
    {
        /// <summary>
        /// The header printed at the top of every report page: the header text and the logo.
        /// </summary>
        Renderable Header { get; }

        string HeaderText { get; set; }

        /// <summary>
        /// The report logo; null when there is none.
        /// </summary>
        BitmapImage Logo { get; }

        ReportFormat ReportFormat { get; set; }

        void LoadLogoFromFile(string fileName);

        void DeleteLogo();
    }
}
