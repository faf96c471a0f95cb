/*
 * Keeps one shared migrating flag and raises PropertyChanged when it changes; every read and write
 * goes through the Instance built by the static constructor.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MigrationTool.Annotations;

namespace MigrationTool.Services
{
    class MigratingNotificationService : IMigratingNotificationService,INotifyPropertyChanged
    {
        public static MigratingNotificationService Instance { get; }
        /// <summary>
        /// Only Instance's copy of this field is used, whatever object the property is called on.
        /// </summary>
        private bool isMigrating; // Fields

        // Properties
        public bool IsMigrating
        {
            get
            {
                return Instance.isMigrating;
            }
            set
            {
                // Setting true twice raises the event only once.
                if (Instance.isMigrating != value)
                {
                    Instance.isMigrating = value;
                    Instance.OnPropertyChanged(nameof(IsMigrating));
                }
            }
        }
        static MigratingNotificationService()
        {
            Instance = new MigratingNotificationService();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The sender is always Instance, because the setter calls this through it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
