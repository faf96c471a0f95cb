// Stand-in for Prism 6.2 (Prism.Core): what DelegateCommand and DelegateCommand<T> share, written from the callers.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Func<object, Task> executeMethod;
        private readonly Func<object, bool> canExecuteMethod;

        // Captured where the view model builds the command (the UI thread), so a change raised from
        // another thread still reaches the bound controls on theirs.
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        protected DelegateCommandBase(Func<object, Task> executeMethod, Func<object, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if (synchronizationContext != null && synchronizationContext != SynchronizationContext.Current)
            {
                synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
                return;
            }

            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected Task ExecuteCore(object parameter) => executeMethod(parameter);

        async void ICommand.Execute(object parameter) => await ExecuteCore(parameter);

        bool ICommand.CanExecute(object parameter) => canExecuteMethod == null || canExecuteMethod(parameter);
    }
}
