// Stands for MvvmCross's commands (IMvxCommand, MvxCommand, MvxAsyncCommand and their typed forms).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    /// <summary>CanExecuteChanged plumbing shared by all commands.</summary>
    public abstract class MvxCommandBase
    {
        /// <summary>
        /// Handlers are held by strong references and run at once on whatever thread raises the
        /// event. MvvmCross's default command helper keeps weak references to handlers, so there a
        /// subscriber can be collected without unsubscribing.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Turns a command argument into T: a string becomes an int/bool/double/... or enum value, so a text
        /// front end can pass typed values; anything else is cast.
        /// </summary>
        internal static T Convert<T>(object parameter)
        {
            if (parameter is T typed) return typed;
            if (parameter == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (parameter is string text)
            {
                if (type.IsEnum) return (T)Enum.Parse(type, text, true);
                if (type.IsPrimitive || type == typeof(decimal))
                    return (T)System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return (T)parameter;
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute(); }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;
        public bool CanExecute(object parameter) => CanExecute(Convert<T>(parameter));
        public void Execute(T parameter) { if (CanExecute(parameter)) _execute(parameter); }
        public void Execute(object parameter) => Execute(Convert<T>(parameter));
    }

    /// <summary>
    /// Runs an async action. Unless concurrent runs are allowed, a second run is refused (CanExecute false)
    /// while one is in progress. Execute(object) is async void so a SynchronizationContext tracks the run.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        readonly bool _allowConcurrentExecutions;
        int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => Volatile.Read(ref _running) > 0;

        protected bool CanRun(Func<bool> canExecute) => (_allowConcurrentExecutions || !IsRunning) && canExecute();

        protected async Task Run(object parameter)
        {
            Interlocked.Increment(ref _running);
            RaiseCanExecuteChanged();
            try
            {
                await ExecuteAsyncImpl(parameter);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }

        protected abstract Task ExecuteAsyncImpl(object parameter);
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        readonly Func<CancellationToken, Task> _execute;
        readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(_ => execute(), canExecute, allowConcurrentExecutions) { }

        public MvxAsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanRun(() => _canExecute?.Invoke() ?? true);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (CanExecute(parameter)) await Run(parameter);
        }

        public async void Execute(object parameter) => await ExecuteAsync(parameter);

        /// <summary>
        /// Every run gets CancellationToken.None, so an action that takes a token is never told to
        /// stop. MvvmCross's async commands pass a token from their own source, which Cancel()
        /// triggers.
        /// </summary>
        protected override Task ExecuteAsyncImpl(object parameter) => _execute(CancellationToken.None);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        readonly Func<T, CancellationToken, Task> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this((p, _) => execute(p), canExecute, allowConcurrentExecutions) { }

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanRun(() => _canExecute?.Invoke(parameter) ?? true);
        public bool CanExecute(object parameter) => CanExecute(Convert<T>(parameter));

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter)) await Run(parameter);
        }

        public async void Execute(object parameter) => await ExecuteAsync(Convert<T>(parameter));
        public void Execute(T parameter) => Execute((object)parameter);

        /// <summary>
        /// As in the untyped command, the token passed here never signals.
        /// </summary>
        protected override Task ExecuteAsyncImpl(object parameter) => _execute(Convert<T>(parameter), CancellationToken.None);
    }
}
