/*
 * Backs a screen that lists screeners, sorts them, adds new ones, edits the selected one in place
 * and removes entries. Edits go through EditingScreenerId and EditingScreenerPassword, which
 * validate each value and write it to the selected Screener only when it passes. New entries are
 * staged in NewScreenerId and NewScreenerPassword until SaveNew validates them and adds a Screener
 * to the shared list. Validation messages are kept per property name and announced through
 * INotifyDataErrorInfo. A single ScreenerSorter serves as the view's CustomSort, so changing its
 * property or order only shows after Screeners.Refresh.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
    internal class ScreenersViewModel : NavigationViewModelBase, INotifyDataErrorInfo
    {
        private bool _isCreatingNew;
        private string _newScreenerId;
        private string _newScreenerPassword;
        private Screener _selectedScreener;
        private string _editingScreenerId;
        private string _editingScreenerPassword;

        /// <summary>
        /// Holds at most one message per property name; posting replaces the previous message, and
        /// posting with no message clears it.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _errors = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// SortOrder and SortProperty read and change this instance directly, so the view does not
        /// re-sort until it is refreshed.
        /// </summary>
        private readonly ScreenerSorter _sorter = new ScreenerSorter();

        public ScreenersViewModel(ListService<Screener> screenerListService)
        {
            ScreenerListService = screenerListService;
            // Wraps the service's Items collection, so additions and removals made through the
            // service appear in this view.
            Screeners = new ListCollectionView(screenerListService.Items) { CustomSort = _sorter };
            SortProperty = ScreenerSortProperty.Id;

            AddNewCommand = new DelegateCommand(AddNew);
            SaveNewCommand = new DelegateCommand(SaveNew);
            // Clears both new-entry errors before hiding the form; the typed values are left as
            // they are, and AddNew resets them on the next open.
            CancelNewCommand = new DelegateCommand(() =>
            {
                PostValidationError(nameof(NewScreenerId));
                PostValidationError(nameof(NewScreenerPassword));
                IsCreatingNew = false;
            });
            SortByIdCommand = new DelegateCommand(() => SetSortProperty(ScreenerSortProperty.Id));
            SortByPasswordCommand = new DelegateCommand(() => SetSortProperty(ScreenerSortProperty.Password));
            SortByIsActiveCommand = new DelegateCommand(() => SetSortProperty(ScreenerSortProperty.IsActive));
            RemoveCommand = new DelegateCommand<Screener>(Remove);

            // Reads the limits from a default Screener so the input lengths the view allows follow
            // the model.
            var model = new Screener();
            MaxNameLength = model.MaxNameLength;
            MaxPasswordLength = model.MaxPasswordLength;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected override string ViewName => ViewNames.ScreenersView;

        public ListService<Screener> ScreenerListService { get; }
        public DelegateCommand SortByIdCommand { get; }
        public DelegateCommand SortByPasswordCommand { get; }
        public DelegateCommand SortByIsActiveCommand { get; }
        public DelegateCommand AddNewCommand { get; }
        public DelegateCommand SaveNewCommand { get; }
        public DelegateCommand CancelNewCommand { get; }
        public DelegateCommand<Screener> RemoveCommand { get; }

        public int MaxNameLength { get; }
        public int MaxPasswordLength { get; }

        public SortOrder SortOrder
        {
            get => _sorter.SortOrder;
            private set
            {
                if (value == _sorter.SortOrder)
                    return;

                _sorter.SortOrder = value;
                OnPropertyChanged();
            }
        }

        public ScreenerSortProperty SortProperty
        {
            get => _sorter.Property;
            set
            {
                if (value == _sorter.Property)
                    return;

                _sorter.Property = value;
                OnPropertyChanged();
            }
        }

        public ListCollectionView Screeners { get; }

        public bool IsCreatingNew
        {
            get => _isCreatingNew;
            set
            {
                if (value == _isCreatingNew)
                    return;

                _isCreatingNew = value;
                OnPropertyChanged();
            }
        }

        public string EditingScreenerId
        {
            get => _editingScreenerId;
            set
            {
                if (value == _editingScreenerId)
                    return;

                _editingScreenerId = value;
                OnPropertyChanged();
                // Clearing the old error first means only the result for the latest value is
                // shown.
                PostValidationError(nameof(EditingScreenerId));

                if (SelectedScreener == null)
                    return;

                // Comparing the trimmed value lets reselecting a screener, which sets this property
                // to its own Id, or spaces around that Id pass without being flagged as a duplicate
                // of itself.
                if (EditingScreenerId?.Trim() == SelectedScreener.Id)
                    return;

                // ValidateId rejects an Id already present in the list.
                if (ValidateId(_editingScreenerId.Trim()))
                {
                    // On failure the screener keeps its old Id while the box shows the rejected
                    // text with an error. For example, with screeners "A" and "B" and "A"
                    // selected, typing "B" fails ValidateId, and A's Id stays "A".
                    _selectedScreener.Id = _editingScreenerId.Trim();
                }
                else
                {
                    PostValidationError(nameof(EditingScreenerId), Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId);
                }
            }
        }

        public string EditingScreenerPassword
        {
            get => _editingScreenerPassword;
            set
            {
                if (value == _editingScreenerPassword)
                    return;

                // Stored trimmed, while the equality check above compares the untrimmed input, so
                // typing "abc " over "abc" still runs the setter and raises change notification.
                _editingScreenerPassword = value?.Trim();
                OnPropertyChanged();
                PostValidationError(nameof(EditingScreenerPassword));

                if (SelectedScreener == null)
                    return;

                if (EditingScreenerPassword == SelectedScreener.Password)
                    return;

                // An empty password passes validation and is written to the screener.
                if (ValidatePassword(_editingScreenerPassword))
                {
                    _selectedScreener.Password = _editingScreenerPassword;
                }
                else
                {
                    PostValidationError(nameof(EditingScreenerPassword), Strings.Configuration_EditScreenerErrorMessage_PasswordContainsIllegalCharacters);
                }
            }
        }

        public string NewScreenerId
        {
            get => _newScreenerId;
            set
            {
                if (value == _newScreenerId)
                    return;

                _newScreenerId = value;
                OnPropertyChanged();
                PostValidationError(nameof(NewScreenerId));
            }
        }

        public string NewScreenerPassword
        {
            get => _newScreenerPassword;
            set
            {
                if (value == _newScreenerPassword)
                    return;

                // Trimmed as it is stored; the new Id, by contrast, is only trimmed in SaveNew.
                _newScreenerPassword = value.Trim();
                OnPropertyChanged();
                PostValidationError(nameof(NewScreenerPassword));
            }
        }

        public Screener SelectedScreener
        {
            get => _selectedScreener;
            set
            {
                if (value == _selectedScreener)
                    return;

                // Assigning the field first makes the editing setters compare against the newly
                // selected screener, so loading its values does not write them back. When the
                // value is null, the editing fields keep the previous values but have nothing to
                // write to.
                _selectedScreener = value;
                if (_selectedScreener != null)
                {
                    EditingScreenerId = _selectedScreener.Id;
                    EditingScreenerPassword = _selectedScreener.Password;
                }

                // Selecting a screener discards any half-typed new entry and closes the new-entry
                // form.
                NewScreenerId = string.Empty;
                NewScreenerPassword = string.Empty;
                IsCreatingNew = false;
                OnPropertyChanged();
            }
        }

        private void Remove(Screener screener)
        {
            ScreenerListService.Items.Remove(screener);
        }

        private void SetSortProperty(ScreenerSortProperty property)
        {
            // Choosing the current column again flips the order, and a different column starts
            // ascending. For example, sorted by Id ascending, sort by Id gives Id descending, and
            // then sort by password gives Password ascending.
            if (_sorter.Property == property)
            {
                ChangeSortOrder();
            }
            else
            {
                SortOrder = SortOrder.Ascending;
            }
            SortProperty = property;
            // Needed because the sorter was changed in place and the view is not told of it
            // otherwise.
            Screeners.Refresh();
        }

        private void ChangeSortOrder()
        {
            SortOrder =
                SortOrder == SortOrder.Ascending
                    ? SortOrder.Descending
                    : SortOrder.Ascending;
        }

        private void AddNew()
        {
            NewScreenerId = string.Empty;
            NewScreenerPassword = string.Empty;

            // Must come before IsCreatingNew is set, because clearing the selection sets
            // IsCreatingNew to false.
            SelectedScreener = null;
            IsCreatingNew = true;
        }

        private bool ValidateId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return false;

            // An exact, case-sensitive match, so "abc" and "ABC" may coexist; callers trim before
            // calling.
            if (ScreenerListService.Items.Any(model => model.Id == id))
            {
                return false;
            }

            return true;
        }

        private bool ValidatePassword(string password)
        {
            // A null or empty password counts as valid; otherwise every character must be an
            // apostrophe, comma, semicolon, period, underscore, ASCII letter, digit, space or
            // hyphen. For example, "ab-1" passes and "pässword" fails on "ä".
            if (string.IsNullOrEmpty(password))
                return true;

            var passwordValidationRule = new Regex("^[';,;.;_;a-zA-Z0-9 -]+$");
            return passwordValidationRule.IsMatch(password);
        }

        private void PostValidationError(string propertyName, string message = null)
        {
            // ErrorsChanged is raised even when only clearing, so bound controls re-read GetErrors
            // and drop a stale message.
            _errors.TryRemove(propertyName, out _);
            if (message != null)
                _errors.TryAdd(propertyName, message);

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void SaveNew()
        {
            // Trimming before the duplicate check stops " A " from being added beside "A".
            NewScreenerId = NewScreenerId.Trim();

            // Stops at the first failing check, so a password error is shown only once the Id is
            // valid.
            if (!ValidateId(NewScreenerId))
            {
                PostValidationError(nameof(NewScreenerId), Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId);
                return;
            }

            if (!ValidatePassword(NewScreenerPassword))
            {
                PostValidationError(nameof(NewScreenerPassword), Strings.Configuration_EditScreenerErrorMessage_PasswordContainsIllegalCharacters);
                return;
            }

            var newScreener = new Screener
            {
                Id = NewScreenerId,
                Password = NewScreenerPassword,
                IsActive = true
            };

            // The form closes but the staged values are not cleared here; AddNew clears them
            // before the next entry.
            ScreenerListService.Items.Add(newScreener);
            IsCreatingNew = false;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns a one-item list when the property has a message and null when it has none.
            if (_errors.TryGetValue(propertyName, out var message))
                return new List<string> { message };

            return null;
        }

        /// <summary>
        /// True while any property has a stored message.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;
    }
}
