// Stand-in for Prism 6.2 (Prism.Core): DelegateCommand, with the awaitable Execute and FromAsyncHandler of that version.
using System;
using System.Threading.Tasks;

namespace Prism.Commands
{
    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null)
        {
        }

        /// <summary>
        /// Unlike Prism, which throws ArgumentNullException, this stub accepts a null delegate
        /// here; a null canExecuteMethod means always executable.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : this(() =>
            {
                executeMethod();
                return Task.FromResult(true);
            }, canExecuteMethod)
        {
        }

        private DelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
            : base(_ => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : _ => canExecuteMethod())
        {
        }

        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod) => new DelegateCommand(executeMethod, null);

        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod, Func<bool> canExecuteMethod) => new DelegateCommand(executeMethod, canExecuteMethod);

        public Task Execute() => ExecuteCore(null);
    }
}
