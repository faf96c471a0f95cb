/*
 * Builds every data file path once, by joining a fixed file name to the given data folder.
 */
using System.IO;
using Seldavex.Lordevan.DataModel;

namespace MigrationTool.Services
{
    internal class PathService : IPathService
    {
        public string AccountsPath { get; }
        public string ScreenersPath { get; }
        public string RiskFactorsPath { get; }
        public string FacilitiesPath { get; }
        public string ProtocolsPath { get; }
        public string DeviceOptionsPath { get; }
        public string ReportHeaderPath { get; }
        public string ReportLogoPath { get; }
        public string DatabasePath { get; }

        /// <summary>
        /// Path.Combine rejects a null dataPath. An empty dataPath leaves bare file names, which
        /// resolve against the working directory, for example "Screeners.bin". A dataPath of
        /// "C:\Data" gives "C:\Data\Screeners.bin".
        /// </summary>
        public PathService(string dataPath)
        {
            AccountsPath = Path.Combine(dataPath, "Accounts.bin");
            ScreenersPath = Path.Combine(dataPath, "Screeners.bin");
            RiskFactorsPath = Path.Combine(dataPath, "RiskFactors.txt");
            FacilitiesPath = Path.Combine(dataPath, "Facilities.txt");
            ProtocolsPath = Path.Combine(dataPath, "Protocols.txt");
            DeviceOptionsPath = Path.Combine(dataPath, "DeviceOptions.txt");
            ReportHeaderPath = Path.Combine(dataPath, "ReportHeader.txt");
            ReportLogoPath = Path.Combine(dataPath, "ReportLogo.bin");
            DatabasePath = Path.Combine(dataPath, "Database.sdf");
        }
    }
}
