/*
 * Dialog view model for editing the service's selected test on a copy. On navigation it keeps the
 * selected test in originalTest and builds EditingTest from DeepCopy results, either one test or a
 * left and right pair. The save command hands both to TestService.SaveChanges on a worker thread
 * and then closes. Cancel closes straight away, so edits to the copy are simply dropped. The
 * screener and facility list view models are exposed for the view to bind to.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class EditTestViewModel : NavigationViewModelBase
        , IDialogAware
    {
        public EditTestViewModel(
              TestService testService
            , ScreenerListViewModel screenerListViewModel
            , FacilityListViewModel facilityListViewModel)
        {
            TestService = testService;
            ScreenerListViewModel = screenerListViewModel;
            FacilityListViewModel = facilityListViewModel;
            CancelCommand = new DelegateCommand(
                () => RequestClose());
            SaveChangesCommand = new DelegateCommand(
                SaveChangesAsync);
            SwapSidesCommand = new DelegateCommand(
                SwapSides);
        }

        protected override string ViewName
        {
            get { return ViewNames.EditTestView; }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (value == isBusy) return;
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public TestService TestService { get; }

        public ScreenerListViewModel ScreenerListViewModel { get; }

        public FacilityListViewModel FacilityListViewModel { get; }

        private ITestWrapper editingTest;
        public ITestWrapper EditingTest
        {
            get { return editingTest; }
            private set
            {
                if (Equals(value, editingTest)) return;
                editingTest = value;
                OnPropertyChanged(nameof(EditingTest));
            }
        }

        public NavigationParameters Result { get; set; }
        public Action RequestClose { get; set; }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand SaveChangesCommand { get; }

        public DelegateCommand SwapSidesCommand { get; }

        private void SwapSides()
        {
            // A single test has no sides, so the command does nothing for it.
            if (!(EditingTest is DualTestWrapper dualTest))
                return;

            // TransferChangesFromLeftToRight runs first, and SwapSides is then called on the
            // object that call returns.
            dualTest
                .TransferChangesFromLeftToRight()
                .SwapSides();
        }

        private ITestWrapper originalTest;
        /// <summary>
        /// The method is async void so it can be a DelegateCommand target. Every exception from the
        /// save is caught below, so none reach the command. Result is assigned only on failure;
        /// after a successful save it keeps whatever value it already had.
        /// </summary>
        private async void SaveChangesAsync()
        {
            IsBusy = true;
            try
            {
                // The save runs on a thread-pool thread so the UI stays responsive while it works.
                // IsBusy stays true until after the dialog has closed.
                await Task.Run(() => TestService.SaveChanges(originalTest, editingTest));
            }
            catch (Exception ex)
            {
                // A failed save (the test no longer stored, or the store not written) goes back
                // to the caller in Result under "Exception".
                Result = new NavigationParameters
                {
                    { "Exception", ex }
                };
            }

            // The dialog closes after the save, whether it succeeded or failed.
            RequestClose();
            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // originalTest keeps the selected test exactly as it was, for SaveChanges to compare
            // against. Edits only ever touch the wrapper built below.
            originalTest = TestService.SelectedTest;
            if (originalTest is SingleTestWrapper singleTest)
            {
                EditingTest = new SingleTestWrapper(singleTest.Test.DeepCopy());
                return;
            }

            // If nothing is selected, or the test is of any other type, EditingTest keeps its
            // previous value.
            if (!(originalTest is DualTestWrapper dualTest))
                return;

            // Each side is copied on its own, so edits and side swaps in the dialog work on the
            // DeepCopy results and not on the selected test's objects.
            EditingTest = new DualTestWrapper(dualTest.LeftTest.DeepCopy(), dualTest.RightTest.DeepCopy());

            IsBusy = false;
        }
    }
}
