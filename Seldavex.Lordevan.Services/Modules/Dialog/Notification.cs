/*
 * A notification the shell lists, with one button that removes it and then runs the caller's
 * action.
 */
using System;
using Prism.Commands;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Modules.Dialog
{
    public class Notification
    {
        public Notification(string header, string message, string actionContent, Action<Notification> action, Action<Notification> dismiss)
        {
            Header = header;
            Message = message;
            ActionContent = actionContent ?? Strings.Dialog_Button_Ok;
            // dismiss runs first, so the notification is already gone from the list when action,
            // which may be null, runs.
            ActionCommand = new DelegateCommand(() =>
            {
                dismiss(this);
                action?.Invoke(this);
            });
        }

        public string Header { get; }

        public string Message { get; }

        public string ActionContent { get; }

        public DelegateCommand ActionCommand { get; }
    }
}
