/*
 * Risk factor list editor that does not derive from the generic code/text editor but repeats its
 * add, save, cancel, sort, remove and restore flow, adding a cap of 32 entries.
 * RiskFactorDescriptions is the defaulting service's Items collection, so every add, removal, sort
 * and restore works on that list. AddNewCommand is enabled only while the count is below the cap,
 * and each step that changes the count re-raises its CanExecuteChanged so the button state follows
 * the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Configuration;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class RiskFactorsViewModel : NavigationViewModelBase
	{
		private readonly RiskFactorDefaultingListService riskFactorDescriptionListService;
		private bool isCreatingNew;

		private string newRiskFactorDescription;
		private RiskFactorDescription selectedDescription;
		private SortOrder sortOrder;

		/// <summary>
		/// Example: at 31 entries AddNewCommand is enabled; after SaveNew makes 32 it is disabled,
		/// and a Remove back to 31 enables it again.
		/// </summary>
		private const int MaxNumberOfRiskFactors = 32;

		public RiskFactorsViewModel(RiskFactorDefaultingListService riskFactorDescriptionListService)
		{
			this.riskFactorDescriptionListService = riskFactorDescriptionListService;
			RiskFactorDescriptions       = riskFactorDescriptionListService.Items;

			// The cap check is re-evaluated only when CanExecuteChanged is raised, which is why
			// each count-changing method raises it.
			AddNewCommand = new DelegateCommand(AddNew, () => RiskFactorDescriptions.Count < MaxNumberOfRiskFactors );
			SaveNewCommand = new DelegateCommand(SaveNew);
			CancelNewCommand = new DelegateCommand(() => IsCreatingNew = false);

			// Sorts by lower-cased text with ordinal comparison in the direction SortOrder holds,
			// then flips SortOrder, so it names the direction the next click applies.
			SortCommand = new DelegateCommand(() =>
			                                  {
				                                  if (SortOrder == SortOrder.Ascending)
				                                  {
					                                  RiskFactorDescriptions.Sort((d1, d2) =>
					                                                           String.CompareOrdinal(
						                                                           d1.Text.ToLowerInvariant(),
						                                                           d2.Text.ToLowerInvariant()));
				                                  }
				                                  else
				                                  {
					                                  RiskFactorDescriptions.Sort((d1, d2) =>
					                                                           String.CompareOrdinal(
						                                                           d2.Text.ToLowerInvariant(),
						                                                           d1.Text.ToLowerInvariant()));
				                                  }

				                                  SortOrder
					                                  = SortOrder == SortOrder.Ascending
						                                  ? SortOrder.Descending
						                                  : SortOrder.Ascending;
			                                  });

			RestoreDefaultsCommand = new DelegateCommand(RestoreFactoryDefaults);

			RemoveCommand = new DelegateCommand<RiskFactorDescription>(Remove);

			// A throwaway description is created only to read its MaxLength for the input limit.
			MaxLength = new RiskFactorDescription().MaxLength;
		}

		protected override string ViewName => ViewNames.RiskFactorsView;

		public DelegateCommand SortCommand { get; }

		public DelegateCommand AddNewCommand { get; }
		public DelegateCommand SaveNewCommand { get; }
		public DelegateCommand CancelNewCommand { get; }

		public DelegateCommand RestoreDefaultsCommand { get; }

		public DelegateCommand<RiskFactorDescription> RemoveCommand { get; }

		public ObservableCollection<RiskFactorDescription> RiskFactorDescriptions { get; }

		public int MaxLength { get; }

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

		public string NewRiskFactorDescription
		{
			get => newRiskFactorDescription;
			set
			{
				if (value == newRiskFactorDescription) return;
				newRiskFactorDescription = value;
				OnPropertyChanged(nameof(NewRiskFactorDescription));
			}
		}

		public RiskFactorDescription SelectedDescription
		{
			get => selectedDescription;
			set
			{
				if (Equals(value, selectedDescription)) return;

				// Leaving a blank entry removes it. This changes the count, so the cap has to be
				// re-checked.
				if (selectedDescription != null &&
				    string.IsNullOrWhiteSpace(selectedDescription.Text))
				{
					riskFactorDescriptionListService.Items.Remove(selectedDescription);
					AddNewCommand.RaiseCanExecuteChanged();
				}

				// Selecting any entry, or clearing the selection, closes the new-entry input.
				selectedDescription = value;
				IsCreatingNew = false;

				OnPropertyChanged(nameof(SelectedDescription));
			}
		}

		private void RestoreFactoryDefaults()
		{
			// Restoring defaults can change the count in either direction, so the cap is
			// re-checked.
			riskFactorDescriptionListService.RestoreDefaults();
			AddNewCommand.RaiseCanExecuteChanged();
		}

		private void Remove(RiskFactorDescription riskFactorDescription)
		{
			riskFactorDescriptionListService.Items.Remove(riskFactorDescription);
			AddNewCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Adds the typed text as a new entry, closes the input and re-checks the cap, since the
		/// list has grown by one.
		/// </summary>
		private void SaveNew()
		{
			riskFactorDescriptionListService.Items.Add(new RiskFactorDescription
			                                           {
				                                           Text = NewRiskFactorDescription
			                                           });
			IsCreatingNew = false;
			AddNewCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// IsCreatingNew is set last because the SelectedDescription setter resets it to false when
		/// the selection changes.
		/// </summary>
		private void AddNew()
		{
			NewRiskFactorDescription = string.Empty;
			SelectedDescription = null;
			IsCreatingNew = true;
		}
	}
}
