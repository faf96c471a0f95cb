/*
 * Tests the dialog module's view models. The generic dialog takes its texts from navigation
 * parameters and closes with the result of the button chosen. The notification service keeps one
 * list that every instance sees, clears entries by header, and removes an entry once its action
 * has run.
 */
using System.Linq;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Dialog.ViewModels;
using Xunit;

namespace Lordevan.Tests.Dialog
{
    public class DialogTests
    {
        [Theory]
        [InlineData(false, GenericDialogResult.Cancelled)]
        [InlineData(true, GenericDialogResult.Ok)]
        public void GenericDialogHandsBackTheChosenButtonWhenItCloses(bool secondButton, GenericDialogResult expected)
        {
            var viewModel = new GenericDialogViewModel();
            var closed = false;
            // Closing goes through this delegate, so replacing it lets the test see that the
            // dialog closed.
            viewModel.RequestClose = () => closed = true;
            // The dialog reads only the parameters, so no region service or URI is given.
            viewModel.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters
            {
                { "Title", "Delete" }, { "Text", "Sure?" }, { "FirstButton", "Cancel" }, { "SecondButton", "Delete" }
            }));
            Assert.Equal(new[] { "Delete", "Sure?", "Cancel", "Delete" }, new[] { viewModel.Title, viewModel.Text, viewModel.FirstButton, viewModel.SecondButton });

            (secondButton ? viewModel.SecondButtonCommand : viewModel.FirstButtonCommand).Execute();

            Assert.True(closed);
            // The first button gives Cancelled and the second gives Ok, whatever their captions
            // say.
            Assert.Equal(expected, viewModel.Result["Result"]);
        }

        [Fact]
        public void NotificationsAreSharedAndClearedBySender()
        {
            var service = new NotificationService();
            var actionRan = false;
            // This notification is posted through the static Instance and read back through a
            // separate service, which shows that the list is shared.
            NotificationService.Instance.Notify("Shell", "Demo", "OK", _ => actionRan = true);
            service.Notify(header: "Patient", message: "Missing field");
            service.Notify("Patient", "Another missing field");

            // Both "Patient" notifications are removed, and the one from "Shell" stays.
            service.ClearNotifications("Patient");
            Assert.Equal("Shell", service.Notifications.Single().Header);

            // Running the action calls the callback and takes the notification off the list.
            service.Notifications.Single().ActionCommand.Execute();
            Assert.True(actionRan);
            Assert.Empty(service.Notifications);
        }
    }
}
