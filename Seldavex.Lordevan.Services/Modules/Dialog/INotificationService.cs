using System;

namespace Seldavex.Lordevan.Modules.Dialog
{
    public interface INotificationService
    {
        /// <summary>
        /// Shows <paramref name="message"/> until the user dismisses it with its button, labelled
        /// <paramref name="actionContent"/> (Ok when null), which also runs <paramref name="action"/>;
        /// <paramref name="header"/> names the sender, whose notifications
        /// <see cref="ClearNotifications"/> removes.
        /// </summary>
        void Notify(string header, string message, string actionContent = null, Action<Notification> action = null);

        void ClearNotifications(string header);
    }
}
