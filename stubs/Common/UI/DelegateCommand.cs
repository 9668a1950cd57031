// A small working replacement for the outside library's command.
using System;
using System.Windows.Input;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A command over two delegates. CanExecuteChanged is raised by RaiseCanExecuteChanged, and
    /// also when WPF suggests a re-query (CommandManager.RequerySuggested, after input and focus
    /// changes), as WPF's own commands are.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        private EventHandler _canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// The text shown for the command (toolbar buttons bind to it).
        /// </summary>
        public string Name { get; set; }

        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// A null <paramref name="canExecute"/> means the command is always enabled.
        /// </summary>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
