using System.Threading;
using System.Threading.Tasks;

namespace MigrationTool.Services
{
    /// <summary>
    /// Moves one section of the earlier local installation's data into the host database platform.
    /// </summary>
    internal interface IMigrationService
    {
        /// <summary>
        /// Null when the section was migrated or skipped, otherwise the message of the failure that
        /// stopped it.
        /// </summary>
        Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken);

        /// <summary>
        /// Sends the section's source files to the recycle bin.
        /// </summary>
        Task Clear();
    }
}
