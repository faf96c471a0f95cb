/*
 * Checks whether the log file exists and opens it, through two members.
 */
namespace MigrationTool.Services
{
    public interface ILogFileService
    {
        bool DoesLogFileExist();

        void OpenLogFile();
    }
}
