namespace Seldavex.Lordevan.Database
{
    /// <summary>
    /// Where the database file of the earlier local installation is.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(string databasePath)
        {
            ConnectionString = "Data Source=" + databasePath;
        }

        public string ConnectionString { get; }
    }
}
