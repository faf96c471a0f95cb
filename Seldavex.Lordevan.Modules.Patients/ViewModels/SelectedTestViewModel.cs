/*
 * Backs the view of a single chosen test. TestDetails and IsDpoae are kept in step with
 * TestService.SelectedTest by a PropertyObserver, so a selection made anywhere else updates this
 * view. Back clears that selection through the same path. Edit and delete open dialogs through
 * IDialogPresenter and run the store work on the thread pool. Delete branches on whether the
 * selection is a single test or a dual test.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class SelectedTestViewModel : NavigationViewModelBase
    {
        private readonly IDialogPresenter dialogPresenter;
        private readonly TestDataParserService testDataParserService;

        /// <summary>
        /// Held for the life of the view model; within this class its handler is the only code that
        /// sets TestDetails from a selection change and the only code that sets IsDpoae.
        /// </summary>
        private readonly PropertyObserver<TestService> testObserver;
        private TestDetails testDetails;

        public SelectedTestViewModel(
            TestService testService, 
            IDialogPresenter dialogPresenter,
            IAccountVerifierService accountVerifierService, 
            TestDataParserService testDataParserService)
        {
            this.dialogPresenter = dialogPresenter;
            this.testDataParserService = testDataParserService;

            testObserver = new PropertyObserver<TestService>(testService)
                .RegisterHandler(service => service.SelectedTest,
                    service =>
                    {
                        // A null selection yields null details and IsDpoae false, because null
                        // compared with DPOAE is false.
                        TestDetails = service.SelectedTest?.ToTestDetails(testDataParserService);
                        IsDpoae = service.SelectedTest?.Method == Enumerations.TestMethod.DPOAE;
                        // IsDpoae is a plain auto-property with no notification of its own, so its
                        // change is raised here by hand.
                        OnPropertyChanged(nameof(IsDpoae));
                    });
            TestService = testService;

            AccountVerifierService = accountVerifierService;

            BackCommand = new DelegateCommand(Back);
            // The edit and delete commands are enabled only when the account service reports the
            // matching permission.
            EditTestCommand = DelegateCommand.FromAsyncHandler(EditTest, () => AccountVerifierService.CanEditTests);
            DeleteTestCommand = DelegateCommand.FromAsyncHandler(DeleteTest, () => AccountVerifierService.CanDeleteTests);
        }

        protected override string ViewName => ViewNames.SelectedTestView;

        public TestService TestService { get; }
        public IAccountVerifierService AccountVerifierService { get; }

        public DelegateCommand BackCommand { get; }
        public DelegateCommand EditTestCommand { get; }
        public DelegateCommand DeleteTestCommand { get; } 

        public TestDetails TestDetails
        {
            get { return testDetails; }
            set
            {
                // Assigning equal details raises no change, so the view does not rebind
                // needlessly.
                if (Equals(value, testDetails)) return;
                testDetails = value;
                OnPropertyChanged();
            }
        }

        public bool IsDpoae { get; set; }

        private async Task DeleteTest()
        {
            // A null selection, or a wrapper of any other type, deletes nothing.
            if (TestService.SelectedTest is SingleTestWrapper single)
            {
                await DeleteSingleTest(single);
            }
            else if (TestService.SelectedTest is DualTestWrapper dual)
            {
                await DeleteDualTest(dual);
            }
        }

        private async Task DeleteSingleTest(SingleTestWrapper single)
        {
            var deleteDialogResult = await dialogPresenter.ShowGenericDialog(
                Strings.Patients_DeleteTestWarning_Title, 
                Strings.Patients_DeleteTestWarning_Message,
                Strings.Common_Cancel,
                Strings.Patients_DeleteWarning_DeleteButton);

            // Any result other than Cancelled goes ahead with the delete.
            if (deleteDialogResult == GenericDialogResult.Cancelled)
            {
                return;
            }

            // The delete runs on the thread pool so the UI thread is not blocked while the store
            // is updated.
            await Task.Run(() =>
            {
                TestService.Delete(single);
            });
        }

        private async Task DeleteDualTest(DualTestWrapper dual)
        {
            var result = await dialogPresenter.ShowDialog(ViewNames.DeleteDualTestView);

            // A null result means the dialog was closed without a choice, so nothing is deleted.
            if (result == null)
            {
                return;
            }

            // The casts require the dialog result to hold bool values under both keys; the two
            // flags are passed to Delete together.
            var deleteLeft = (bool)result["DeleteLeft"];
            var deleteRight = (bool)result["DeleteRight"];

            await Task.Run(() => { TestService.Delete(dual, deleteLeft, deleteRight); });
        }

        private async Task EditTest()
        {
            var result = await dialogPresenter.ShowDialog(ViewNames.EditTestView);
            // A failed save is reported. A null result or any other value reloads the details as a
            // successful edit.
            var exception = result?["Exception"] as Exception;

            if (exception == null)
            {
                // Rebuilds the details from the current SelectedTest. The observer fires only when
                // SelectedTest itself is replaced, not when the data inside it changes.
                TestDetails = TestService.SelectedTest.ToTestDetails(testDataParserService);
            }
            else
            {
                // The error dialog shows the exception's message with a single OK button, since
                // the first button text is empty.
                await dialogPresenter.ShowGenericDialog(Strings.SelectedTestViewModel_EditTest_Test_not_found, exception.Message, string.Empty, Strings.Dialog_Button_Ok);
            }
        }

        private void Back()
        {
            // Setting the selection to null triggers the observer, which clears TestDetails and
            // sets IsDpoae to false.
            TestService.SelectedTest = null;
        }
    }
}
