using System.IO;
using System.Linq;

namespace MigrationTool.Services
{
    /// <summary>
    /// The sections the user chose to migrate. A section can be chosen only when the earlier
    /// local installation left at least one of its files.
    /// </summary>
    internal class UserChoice
    {
        private readonly IPathService pathService;

        public UserChoice(IPathService pathService)
        {
            this.pathService = pathService;
        }

        public bool IsPatientAndTestSelected { get; set; }
        public bool IsConfigurationSelected { get; set; }
        public bool IsDeviceConfigurationSelected { get; set; }
        public bool IsAccountsSelected { get; set; }
        public bool IsReportConfigurationSelected { get; set; }
        public bool IsDeleteSourceFilesSelected { get; set; }

        public bool IsPatientAndTestEnabled => AnyExists(pathService.DatabasePath);
        public bool IsConfigurationEnabled => AnyExists(pathService.ScreenersPath, pathService.FacilitiesPath, pathService.RiskFactorsPath);
        public bool IsDeviceConfigurationEnabled => AnyExists(pathService.ProtocolsPath, pathService.DeviceOptionsPath);
        public bool IsAccountsEnabled => AnyExists(pathService.AccountsPath);
        public bool IsReportConfigurationEnabled => AnyExists(pathService.ReportHeaderPath, pathService.ReportLogoPath);

        private static bool AnyExists(params string[] paths) => paths.Any(File.Exists);
    }
}
