// Stand-in for MvvmCross 6.x (MvvmCross.Commands): ICommand implementations over delegates.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// A plain event holds its handlers strongly, so subscribers live as long as the command,
        /// unlike MvvmCross, whose default command helper keeps them through weak references.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));
        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(Cast(parameter));
        }

        public void Execute() => Execute(null);

        private static T Cast(object parameter) => parameter is T value ? value : default;
    }

    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            _execute = execute;
            _canExecute = canExecute;
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool CanExecute(object parameter) => (_allowConcurrentExecutions || _running == 0) && (_canExecute == null || _canExecute());
        public bool CanExecute() => CanExecute(null);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
                return;
            _running++;
            RaiseCanExecuteChanged();
            try
            {
                await _execute();
            }
            finally
            {
                _running--;
                RaiseCanExecuteChanged();
            }
        }

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);
        public void Execute() => Execute(null);
    }
}
