/*
 * Wraps a delegate as an ICommand so that view buttons can call view-model methods. The
 * non-generic form ignores the command parameter; the generic form casts it to T. Neither raises
 * CanExecuteChanged on its own; the owner has to call RaiseCanExecuteChanged.
 */
using System.Windows.Input;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// Simple ICommand implementation for MVVM binding — WPF Buttons cannot call
    /// methods / ViewModel properties directly, they need a command.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>
        /// With no predicate, the command is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
        public void Execute(object? parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T?, bool>? _canExecute;

        public RelayCommand(Action<T> execute, Func<T?, bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>
        /// A parameter that is not a T, including null, becomes default(T). For a reference type,
        /// the handler receives null and must check for it.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter is T t ? t : default) ?? true;
        public void Execute(object? parameter) => _execute(parameter is T t ? t : default!);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
