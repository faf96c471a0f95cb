// Stand-in for SQL Server Compact (System.Data.SqlServerCe), the local database engine of the
// earlier installation: the connection reads the same tables from a SQLite file through
// Microsoft.Data.Sqlite, with the same "Data Source=<file>" connection string. Like the engine it
// stands in for, it lets go of the file when closed (no pooling), so the file can be deleted.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : SqliteConnection
    {
        public SqlCeConnection(string connectionString)
            : base(new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString())
        {
        }
    }
}
