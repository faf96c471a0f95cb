/*
 * Base for bindable objects: OnPropertyChanged raises PropertyChanged, taking the calling member's
 * name from the compiler when no name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seldavex.Lordevan.Utilities
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
