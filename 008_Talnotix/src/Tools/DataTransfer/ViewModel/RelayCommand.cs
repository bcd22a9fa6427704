using System;
using System.Windows.Input;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    /// <summary>
    /// A command running an action; it is asked again whether it can run on every WPF requery as well as on
    /// <see cref="RaiseCanExecuteChanged"/>.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        private event EventHandler m_CanExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                m_CanExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                m_CanExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            m_CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
