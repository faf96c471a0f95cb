/*
 * Holds the new and existing values of one property for a merge, along with a MergeSource choice
 * and an enabled flag, and raises a change notification through ViewModelBase only when an
 * assigned value differs from the stored one.
 */
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class MergePropertyViewModel<T> : ViewModelBase
    {
        #region Fields

        private T newValue;
        private T existingValue;
        private MergeSource source;
        private bool isEnabled;

        #endregion

        #region Properties

        public T NewValue
        {
            get => newValue;
            set
            {
                // The static object.Equals treats two nulls as equal and accepts null on either
                // side, so assigning null over null raises no notification; otherwise it uses the
                // type's own Equals.
                if (Equals(value, newValue)) return;
                newValue = value;
                OnPropertyChanged();
            }
        }

        public T ExistingValue
        {
            get => existingValue;
            set
            {
                if (Equals(value, existingValue)) return;
                existingValue = value;
                OnPropertyChanged();
            }
        }

        public MergeSource Source
        {
            get => source;
            set
            {
                // MergeSource is compared with its == operator, not object.Equals as the generic
                // values are.
                if (value == source) return;
                source = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
