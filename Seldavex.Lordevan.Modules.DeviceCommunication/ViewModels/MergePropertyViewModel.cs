/*
 * Holds one field's incoming value and stored value during a merge, plus which side is chosen
 * (Source) and whether the choice is offered (IsEnabled). Every setter ignores a value equal to
 * the current one; otherwise it stores the value and raises a change notification for that
 * property alone. Setting one property never changes or notifies another.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class MergePropertyViewModel<T> : ViewModelBase
    {
        T newValue;
        T existingValue;
        MergeSource source;
        bool isEnabled;

        public T NewValue
        {
            get => newValue;
            set
            {
                // The static object Equals treats two nulls as equal, so assigning null over null
                // raises nothing; otherwise it calls the current value's Equals, which for a class
                // that does not override it compares references.
                if (Equals(value, newValue))
                {
                    return;
                }

                newValue = value;
                OnPropertyChanged(nameof(NewValue));
            }
        }

        public T ExistingValue
        {
            get => existingValue;
            set
            {
                if (Equals(value, existingValue))
                {
                    return;
                }

                existingValue = value;
                OnPropertyChanged(nameof(ExistingValue));
            }
        }

        public MergeSource Source
        {
            get => source;
            set
            {
                if (value == source)
                {
                    return;
                }

                source = value;
                OnPropertyChanged(nameof(Source));
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled)
                {
                    return;
                }

                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}
