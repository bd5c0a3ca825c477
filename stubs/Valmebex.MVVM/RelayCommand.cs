// Stand-in for the maker's MVVM library (Valmebex.MVVM): a command that calls delegates.
using System;
using System.Windows.Input;

namespace Valmebex.MVVM
{
    /// <summary>
    /// A command whose execution and availability are delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        /// <summary>
        /// Creates a command that can always execute.
        /// </summary>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a command that can execute while <paramref name="canExecute"/> is true.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            m_Execute = execute ?? throw new ArgumentNullException("execute");
            m_CanExecute = canExecute;
        }

        /// <summary>
        /// Raised when the command's availability may have changed: whenever WPF asks commands again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Tells whether the command can execute.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
