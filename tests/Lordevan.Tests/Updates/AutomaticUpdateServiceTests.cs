/*
 * Builds the automatic update service over its update-info file and the update checker, waits for
 * its first check, and asserts that it found no update, stored today as the last check and raised
 * no notification.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdateService;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Updates
{
    public class AutomaticUpdateServiceTests : TempFolderTests
    {
        [Fact]
        public async Task TheFirstCheckOfTheDayFindsNoUpdateAndIsRecorded()
        {
            // As the Bootstrapper builds it, over its crypted update-info file.
            var file = Path.Combine(Folder, "updateinfo.release.crypted");
            var persistent = new JsonSerializer<AutomaticUpdateService.Data>(new CryptedFile(file));
            var notifications = new NotificationService();
            var service = new AutomaticUpdateService(persistent, new AutoUpdateService(), notifications);

            // Polls up to 500 times 10 ms, five seconds; if no result arrives, the next assertion
            // fails on null.
            for (var i = 0; service.AvailableUpdate == null && i < 500; i++)
            {
                await Task.Delay(10);
            }

            Assert.False(service.AvailableUpdate.UpdateAvailable);
            Assert.Equal(DateTime.Today, persistent.Restore().LastCheck.Date);
            Assert.Empty(notifications.Notifications);
        }
    }
}
