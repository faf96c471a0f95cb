/*
 * Finds the file written by the first log4net FileAppender on the root logger, and can report
 * whether that file exists or open it with the shell.
 */
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace MigrationTool.Services
{
    public class LogFileService : ILogFileService
    {
        private static string LogFilePath
        {
            get
            {
                // If the repository is not a Hierarchy this cast throws; with no FileAppender the
                // empty path makes DoesLogFileExist return false.
                var fileAppender = ((Hierarchy)log4net.LogManager.GetRepository())
                    .Root.Appenders.OfType<FileAppender>()
                    .FirstOrDefault();

                if (fileAppender == null)
                {
                    return string.Empty;
                }

                return fileAppender.File;
            }
        }

        public bool DoesLogFileExist()
        {
            return File.Exists(LogFilePath);
        }

        public void OpenLogFile()
        {
            // Any failure to start the viewer is swallowed, so opening the log never interrupts
            // the caller.
            try
            {
                System.Diagnostics.Process.Start(LogFilePath);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
