// Stand-in for the host framework's view model base and command classes
// (Zensaro.AnalysisApplication.Infrastructure).
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// Base of the view models: change notification and disposal.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged" /> once for each name.
        /// </summary>
        protected void OnPropertyChanged(params string[] names)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            foreach (string name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            OnDispose();
        }
    }

    /// <summary>
    /// A command that runs an action and can always execute.
    /// </summary>
    public class GenericCommand : ICommand
    {
        private readonly Action _execute;

        public GenericCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// A command that runs an action with its parameter, when the optional check allows it.
    /// </summary>
    public class GenericCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public GenericCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public GenericCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
