using System.Data.SqlServerCe;

namespace Seldavex.Lordevan.Database
{
    /// <summary>
    /// Opens the database of the earlier local installation.
    /// </summary>
    public class ContextFactory
    {
        private readonly ConnectionInfo connectionInfo;

        public ContextFactory(ConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
        }

        /// <summary>
        /// An open connection; the caller disposes it.
        /// </summary>
        public SqlCeConnection Create()
        {
            var connection = new SqlCeConnection(connectionInfo.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
