namespace Seldavex.Lordevan.Utilities {
    public class LocalSettingsService {
        public LocalSettingsService(IPersistent<LocalSettings> persistent) {
            try {
                Settings = persistent.Restore();
            }
            catch (PersistentFailedException) {
                // User has not yet used the application or data has been removed
                Settings = new LocalSettings {
                    AllowUsageStatistics = true // Our default if no preferences have been saved
                };
            }

            // Subscribed only after restore or default creation, so building the defaults triggers
            // no write. After that, every property change stores the whole settings object. A
            // failing Store is not caught here.
            Settings.PropertyChanged += (_, __) => {
                persistent.Store(Settings);
            };
        }
        
        public LocalSettings Settings { get; }
    }
}
