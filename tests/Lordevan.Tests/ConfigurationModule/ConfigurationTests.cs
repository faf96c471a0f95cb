/*
 * Drives the screener, risk factor and ethnicity configuration view models over list services
 * backed by persisted lists in the test folder. The screener tests build the view model without
 * its constructor and call its private SaveNew and Remove methods through reflection. They then
 * read the shared ListService to see what was kept. The list tests run commands and check the
 * service's items, including the restore to defaults.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Configuration.ViewModels;
using Seldavex.Lordevan.Services.Configuration;
using Seldavex.Lordevan.Utilities;
using Xunit;
using static Lordevan.Tests.TestHelpers;
using Strings = Seldavex.Lordevan.Translations.Properties.Strings;

namespace Lordevan.Tests.ConfigurationModule
{
    public class ConfigurationTests : TempFolderTests
    {
        /// <summary>
        /// Shared by the view model that Screeners builds and by the asserts, so both see the same
        /// Items.
        /// </summary>
        private readonly ListService<Screener> screeners;

        public ConfigurationTests()
        {
            screeners = new ListService<Screener>(Persistent<List<Screener>>());
        }

        private ScreenersViewModel Screeners()
        {
            // Two seeded screeners, the first active and the second not; each call adds them
            // again, so each test calls Screeners once.
            screeners.Items.Add(new Screener { Id = "anna", IsActive = true });
            screeners.Items.Add(new Screener { Id = "ben" });
            // The view model is made without running its constructor, and only the screener
            // service's backing field and the error dictionary are filled in.
            return WithoutConstructor<ScreenersViewModel>(("<ScreenerListService>k__BackingField", screeners), ("_errors", new ConcurrentDictionary<string, string>()));
        }

        /// <summary>
        /// GetErrors gives null when the property has no error, so this returns null then; more
        /// than one error would make Single throw.
        /// </summary>
        private static string Error(ScreenersViewModel viewModel, string property) => viewModel.GetErrors(property)?.Cast<string>().Single();

        [Theory]
        [InlineData(" ", "", "NewScreenerId")]
        [InlineData("anna", "", "NewScreenerId")]
        [InlineData("carl", "pa$$", "NewScreenerPassword")]
        [InlineData(" carl ", "a-b_c.d", null)]
        public void ScreenerIsAddedOnlyWithAUniqueIdAndAPasswordOfAllowedCharacters(string id, string password, string errorProperty)
        {
            var viewModel = Screeners();
            viewModel.NewScreenerId = id;
            viewModel.NewScreenerPassword = password;

            Call(viewModel, "SaveNew");

            // The valid case is trimmed to carl and saved active. A blank or taken ID fails on the
            // ID, and an illegal character fails on the password; either failure leaves only the
            // two seeded screeners.
            if (errorProperty == null)
            {
                Assert.False(viewModel.HasErrors);
                Assert.Contains(screeners.Items, s => s.Id == "carl" && s.Password == "a-b_c.d" && s.IsActive);
                return;
            }

            Assert.Equal(errorProperty == "NewScreenerId" ? Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId
                : Strings.Configuration_EditScreenerErrorMessage_PasswordContainsIllegalCharacters, Error(viewModel, errorProperty));
            Assert.Equal(2, screeners.Items.Count);
        }

        [Fact]
        public void SelectedScreenerIsEditedWhenValidAndRemoved()
        {
            var viewModel = Screeners();
            var anna = screeners.Items[0];
            viewModel.SelectedScreener = anna;

            // A taken ID is refused and the selected screener keeps its old ID; a unique ID and a
            // valid password are written straight into it, and the valid password clears the error
            // the invalid one raised.
            viewModel.EditingScreenerId = "ben";
            Assert.Equal(("anna", Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId), (anna.Id, Error(viewModel, "EditingScreenerId")));
            viewModel.EditingScreenerId = "dora";
            viewModel.EditingScreenerPassword = "x!";
            viewModel.EditingScreenerPassword = "secret";
            Assert.Equal(("dora", "secret"), (anna.Id, anna.Password));
            Assert.False(viewModel.HasErrors);

            Call(viewModel, "Remove", anna);
            Assert.Equal(new[] { "ben" }, screeners.Items.Select(s => s.Id));
        }

        [Fact]
        public void RiskFactorsStopAt32AndAreRestoredToTheDefaults()
        {
            var defaults = new List<RiskFactorDescription> { new RiskFactorDescription { Text = "NICU" }, new RiskFactorDescription { Text = "Family history" } };
            var service = new RiskFactorDefaultingListService(Persistent<List<RiskFactorDescription>>(), defaults,
                new IntroducedRiskFactorListService(Persistent<List<CodeTextBase>>()));
            var viewModel = new RiskFactorsViewModel(service);
            ICommand add = viewModel.AddNewCommand;

            // Adds, names and saves entries until the Add command disables itself, which the
            // assert below fixes at 32 items.
            for (var i = 0; add.CanExecute(null); i++)
            {
                add.Execute(null);
                viewModel.NewRiskFactorDescription = $"Risk {i}";
                viewModel.SaveNewCommand.Execute();
            }

            Assert.Equal(32, service.Items.Count);
            // A blank entry is dropped when the selection moves off it, which lets Add back in.
            var addReenabled = false;
            add.CanExecuteChanged += (_, __) => addReenabled = add.CanExecute(null);
            // The last entry is blanked, then the selection moves onto it and off again; the entry
            // is dropped, the count falls to 31, and Add reports itself executable again through
            // CanExecuteChanged.
            service.Items[31].Text = " ";
            viewModel.SelectedDescription = service.Items[31];
            viewModel.SelectedDescription = service.Items[0];
            Assert.Equal((31, true), (service.Items.Count, addReenabled));

            // Restoring replaces every entry with the two defaults, which makes room for Add
            // again.
            viewModel.RestoreDefaultsCommand.Execute();
            Assert.Equal(new[] { "NICU", "Family history" }, service.Items.Select(r => r.Text));
            Assert.True(add.CanExecute(null));
        }

        [Fact]
        public void PickListIsEditedAndRestoredToItsDefaults()
        {
            var service = new DefaultingListService<EthnicityDescription>(Persistent<List<EthnicityDescription>>(),
                new List<EthnicityDescription> { new EthnicityDescription { Text = "b" }, new EthnicityDescription { Text = "a" } });
            var viewModel = new EthnicitiesViewModel(service);

            viewModel.AddNewCommand.Execute();
            viewModel.NewName = "c";
            viewModel.SaveNewCommand.Execute();
            viewModel.SelectedItem = service.Items[0];
            // The entry at index 0, b, is blanked while selected and dropped when the selection
            // clears, so only a and c take part in the sort.
            service.Items[0].Text = " ";
            viewModel.SelectedItem = null;
            viewModel.SortCommand.Execute();
            viewModel.SortCommand.Execute();
            Assert.Equal(new[] { "c", "a" }, viewModel.Items.Select(e => e.Text));

            viewModel.RestoreDefaultsCommand.Execute();
            // Restore brings back b and a in their default order and drops the added c.
            Assert.Equal(new[] { "b", "a" }, service.Items.Select(e => e.Text));
        }
    }
}
