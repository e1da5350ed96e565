using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Telvonex.Core.Logging;

namespace Telvonex.UI.Mvvm
{
    /// <summary>
    /// A command that starts an asynchronous action and does not wait for it; a fault of the
    /// action is logged.
    /// </summary>
    public class RelayCommandAsync : ICommand
    {
        private readonly Func<Task> execute;

        private readonly Func<bool> canExecute;

        public RelayCommandAsync(Func<Task> execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute().FailOnFaulted();
        }
    }
}
