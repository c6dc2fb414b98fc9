using System;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Common.Commands
{
    /// <summary>
    /// Command running a delegate with the command parameter. Without a can-execute delegate it can always run.
    /// </summary>
    public class SimpleParameterCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public SimpleParameterCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised whenever WPF suggests that commands check again whether they can run.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc/>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <inheritdoc/>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
