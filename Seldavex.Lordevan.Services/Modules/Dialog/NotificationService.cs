using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// The notifications the shell shows. The bootstrapper builds the one instance and registers
    /// it, so the container and <see cref="Instance"/> share it.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public NotificationService()
        {
            Instance = this;
        }

        public static NotificationService Instance { get; private set; }

        public ObservableCollection<Notification> Notifications { get; } = new ObservableCollection<Notification>();

        public void Notify(string header, string message, string actionContent = null, Action<Notification> action = null)
        {
            Notifications.Add(new Notification(header, message, actionContent, action, n => Notifications.Remove(n)));
        }

        public void ClearNotifications(string header)
        {
            foreach (var notification in Notifications.Where(n => n.Header == header).ToList())
            {
                Notifications.Remove(notification);
            }
        }
    }
}
