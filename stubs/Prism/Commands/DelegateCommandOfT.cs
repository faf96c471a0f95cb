// Stand-in for Prism 6.2 (Prism.Core): DelegateCommand<T>, a command whose handler takes the command parameter.
using System;
using System.Threading.Tasks;

namespace Prism.Commands
{
    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : base(parameter =>
            {
                executeMethod((T)parameter);
                return Task.FromResult(true);
            }, null)
        {
        }
    }
}
