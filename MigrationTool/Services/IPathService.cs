/*
 * Each property is the path to one source file. UserChoice tests these paths with File.Exists to
 * enable sections, and migration services read the files and send them to the recycle bin.
 */
namespace MigrationTool.Services
{
    /// <summary>
    /// The files of the earlier local installation.
    /// </summary>
    internal interface IPathService
    {
        string AccountsPath { get; }
        string ScreenersPath { get; }
        string RiskFactorsPath { get; }
        string FacilitiesPath { get; }
        string ProtocolsPath { get; }
        string DeviceOptionsPath { get; }
        string ReportHeaderPath { get; }
        string ReportLogoPath { get; }
        string DatabasePath { get; }
    }
}
