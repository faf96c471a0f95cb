/*
 * Records each upload attempt in the database log with its target, remote file name, outcome,
 * error message and current user, and reads entries back filtered by target. Counting and paging
 * both read every entry of the category and filter in memory; paging reverses the order the log
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using IA.Atlas.Adapter;
using Seldavex.Lordevan.Atlas;

namespace Seldavex.Lordevan.Services.Upload
{
    public interface IUploadLoggingService
    {
        void Log(UploadTarget target, string fileName, bool isSuccessful, string message);

        long GetUploadLogCount(UploadTarget target);

        /// <summary>
        /// The target's uploads, newest first, skip and take giving the page.
        /// </summary>
        List<UploadLogInformation> GetUploadLogs(UploadTarget target, int skip, int take);
    }

    public class UploadLogInformation : DbLogEntry
    {
        public UploadTarget Target { get; set; }

        public string FileName { get; set; }

        public bool IsSuccessful { get; set; }

        public string Message { get; set; }

        public string User { get; set; }
    }

    /// <summary>
    /// The history of uploads, kept in the database log.
    /// </summary>
    public class UploadLoggingService : IUploadLoggingService
    {
        /// <summary>
        /// Keeps upload entries apart from other entries in the same database log, both when
        /// writing and reading.
        /// </summary>
        private const string Category = "UploadLog";

        private readonly IDbLog dbLog;
        private readonly IAtlasAdapter adapter;

        public UploadLoggingService(IDbLog dbLog, IAtlasAdapter adapter)
        {
            this.dbLog = dbLog;
            this.adapter = adapter;
        }

        public void Log(UploadTarget target, string fileName, bool isSuccessful, string message)
        {
            // User is null when the adapter has no current user.
            dbLog.Write(Category, new[]
            {
                new UploadLogInformation { Target = target, FileName = fileName, IsSuccessful = isSuccessful, Message = message, User = adapter.CurrentUser?.Name }
            });
        }

        public long GetUploadLogCount(UploadTarget target)
        {
            return Find(target).LongCount();
        }

        public List<UploadLogInformation> GetUploadLogs(UploadTarget target, int skip, int take)
        {
            // Example: with 25 entries, skip 10 and take 10 return the 15th down to the 6th entry
            // in read order.
            return Find(target).Reverse().Skip(skip).Take(take).ToList();
        }

        private IEnumerable<UploadLogInformation> Find(UploadTarget target)
        {
            // Target is compared after reading, so every entry of the category is loaded each
            // time.
            return dbLog.Read<UploadLogInformation>(Category).Where(e => e.Target == target);
        }
    }
}
