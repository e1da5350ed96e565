using System;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace Telvonex.UI.Mvvm
{
    /// <summary>
    /// A command that starts an asynchronous action and does not wait for it; a fault of the
    /// action is logged.
    /// </summary>
    public class RelayCommandAsync : RelayCommand
    {
        public RelayCommandAsync(Func<Task> execute, Func<bool> canExecute = null)
            : base(() => execute().FailOnFaulted(), canExecute)
        {
        }
    }
}
