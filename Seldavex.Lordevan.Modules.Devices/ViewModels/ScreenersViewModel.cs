/*
 * Presents screeners in a collection view and offers two commands that re-sort the service's own
 * list, by Id or by Code.
 */
using System;
using System.Windows.Data;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class ScreenersViewModel : NavigationViewModelBase
    {
        public ScreenersViewModel(ListService<Screener> screenerListService)
        {
            Screeners = new ListCollectionView(screenerListService.Items);
            // Both Ids are lower-cased before the ordinal compare, so the order ignores case: "a2"
            // sorts before "B1".
            SortByIdCommand = new DelegateCommand(() => screenerListService.Items.Sort((a, b) => string.Compare(a.Id.ToLowerInvariant(), b.Id.ToLowerInvariant(), StringComparison.Ordinal)));
            // A screener may have no Code; string.Compare ranks null before any string, so such
            // screeners sort first.
            SortByCodeCommand = new DelegateCommand(() => screenerListService.Items.Sort((a, b) => string.Compare(a.Code?.ToLowerInvariant(), b.Code?.ToLowerInvariant(), StringComparison.Ordinal)));
        }

        protected override string ViewName => ViewNames.ScreenersView;

        public ListCollectionView Screeners { get; }

        public DelegateCommand SortByIdCommand { get; }

        public DelegateCommand SortByCodeCommand { get; }
    }
}
