namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A user account of the earlier local installation, which the migration tool moves into the
    /// host database platform.
    /// </summary>
    public class Account
    {
        public string AccountName { get; set; }

        public string Password { get; set; }

        public bool IsAdministrator { get; set; }
    }
}
