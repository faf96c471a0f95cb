/*
 * Generic editor view model for a list of code/text entries held by a list service. The bound
 * Items collection is the service's own Items, so adds, removals and sorts change that list
 * directly. Creating an entry takes two steps: AddNewCommand opens the input state
 * (IsCreatingNew), then SaveNewCommand appends an entry with NewName as its text or
 * CancelNewCommand closes the input. When a DefaultingListService is given, a restore-defaults
 * command is offered as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	public class CodeTextBaseViewModel<T> : NavigationViewModelBase where T : CodeTextBase, new()
	{
		private readonly DefaultingListService<T> defaultingListService;
		protected readonly ListService<T> listService;
		private bool isCreatingNew;
		private string newName;
		private T selectedItem;
		private SortOrder sortOrder;
		private bool canRestoreDefaults;

		/// <summary>
		/// Chains to the ListService constructor first, so Items and the shared commands exist
		/// before restore support is added. Only this constructor sets the defaulting service and
		/// creates RestoreDefaultsCommand, so with the other constructor that command stays null
		/// and CanRestoreDefaults stays false.
		/// </summary>
		public CodeTextBaseViewModel(string viewName, DefaultingListService<T> defaultingListService)
			: this(viewName, (ListService<T>) defaultingListService)
		{
			this.defaultingListService = defaultingListService;

			CanRestoreDefaults   = true;
			RestoreDefaultsCommand = new DelegateCommand(RestoreFactoryDefaults);
		}

		public CodeTextBaseViewModel(string viewName, ListService<T> listService)
		{
			ViewName = viewName;

			this.listService = listService;
			Items = listService.Items;

			// A throwaway T is built only to read its MaxLength, which the view can use as the
			// input limit.
			MaxLength = new T().MaxLength;

			AddNewCommand    = new DelegateCommand(AddNew);
			// Save is enabled only for a non-blank name; the NewName setter re-raises
			// CanExecuteChanged so the state follows typing.
			SaveNewCommand   = new DelegateCommand(SaveNew, () => !string.IsNullOrWhiteSpace(NewName));
			CancelNewCommand = new DelegateCommand(() => IsCreatingNew = false);

			// Sorts by lower-cased text with ordinal comparison in the direction SortOrder holds,
			// then flips SortOrder, so SortOrder names the next click's direction; e.g. with
			// Ascending, "beta","Alpha" becomes "Alpha","beta" and SortOrder turns Descending.
			SortCommand = new DelegateCommand(() =>
			                                  {
				                                  if (SortOrder == SortOrder.Ascending)
				                                  {
					                                  Items.Sort((d1, d2) =>
						                                             String.CompareOrdinal(
							                                             d1.Text.ToLowerInvariant(),
							                                             d2.Text.ToLowerInvariant()));
				                                  }
				                                  else
				                                  {
					                                  Items.Sort((d1, d2) =>
						                                             String.CompareOrdinal(
							                                             d2.Text.ToLowerInvariant(),
							                                             d1.Text.ToLowerInvariant()));
				                                  }

				                                  SortOrder
					                                  = SortOrder == SortOrder.Ascending
						                                  ? SortOrder.Descending
						                                  : SortOrder.Ascending;
			                                  });

			RemoveCommand = new DelegateCommand<T>(Remove);
		}

		protected override string ViewName { get; }

		public DelegateCommand SortCommand { get; }
		public DelegateCommand AddNewCommand { get; }
		public DelegateCommand SaveNewCommand { get; }
		public DelegateCommand CancelNewCommand { get; }
		public DelegateCommand RestoreDefaultsCommand { get; }
		public DelegateCommand<T> RemoveCommand { get; }

		public ObservableCollection<T> Items { get; }

		public bool CanRestoreDefaults
		{
			get => canRestoreDefaults;
			set
			{
				if (value == canRestoreDefaults) return;
				canRestoreDefaults = value;
				OnPropertyChanged(nameof(CanRestoreDefaults));
			}
		}

		public bool IsCreatingNew
		{
			get => isCreatingNew;
			set
			{
				if (value == isCreatingNew) return;
				isCreatingNew = value;
				OnPropertyChanged(nameof(IsCreatingNew));
			}
		}

		public SortOrder SortOrder
		{
			get => sortOrder;
			set
			{
				if (value == sortOrder) return;
				sortOrder = value;
				OnPropertyChanged(nameof(SortOrder));
			}
		}

		public string NewName
		{
			get => newName;
			set
			{
				if (value == newName) return;
				newName = value;
				SaveNewCommand.RaiseCanExecuteChanged();
				OnPropertyChanged(nameof(NewName));
			}
		}

		public T SelectedItem
		{
			get => selectedItem;
			set
			{
				// Moving away from an item whose text is blank or whitespace removes it from the
				// list; any real selection change also closes the new-entry input.
				if (Equals(value, selectedItem)) return;

				if (selectedItem != null &&
				    string.IsNullOrWhiteSpace(selectedItem.Text))
				{
					listService.Items.Remove(selectedItem);
				}

				selectedItem = value;
				IsCreatingNew = false;

				OnPropertyChanged(nameof(SelectedItem));
			}
		}

		public int MaxLength { get; }

		private void RestoreFactoryDefaults()
		{
			defaultingListService.RestoreDefaults();
			AddNewCommand.RaiseCanExecuteChanged();
		}

		private void Remove(T item)
		{
			listService.Items.Remove(item);
		}

		protected virtual void SaveNew()
		{
			listService.Items.Add(new T
			                       {
				                       Text = NewName
			                       });
			IsCreatingNew = false;
		}

		/// <summary>
		/// IsCreatingNew is set last because the SelectedItem setter resets it to false; clearing
		/// NewName also disables SaveNewCommand until text is typed.
		/// </summary>
		private void AddNew()
		{
			NewName = string.Empty;
			SelectedItem = null;
			IsCreatingNew = true;
		}
	}

	/// <summary>
	/// Design-time only; the error-level Obsolete attribute makes any reference from code fail to
	/// compile.
	/// </summary>
	[Serializable]
	[Obsolete("Just for DataContext-DesignInstance", true)]
	internal class DesignCodeTextBaseViewModel : CodeTextBaseViewModel<CodeTextBase>
	{
		public DesignCodeTextBaseViewModel()
			: base(string.Empty, (DefaultingListService<CodeTextBase>) null)
		{
		}
	}
}
