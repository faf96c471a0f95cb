namespace MigrationTool.Services
{
    internal interface IMigratingNotificationService
    {
        /// <summary>
        /// Set while a migration runs.
        /// </summary>
        bool IsMigrating { get; set; }
    }
}
