// Stand-in for SimpleMvvmToolkit (not available): the view-model base with Notify, the
// notification arguments and the delegate commands that MainViewModel uses.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace SimpleMvvmToolkit
{
    public class NotificationEventArgs<TOutgoing> : EventArgs
    {
        public NotificationEventArgs(string message, TOutgoing data)
        {
            Message = message;
            Data = data;
        }

        public string Message { get; private set; }
        public TOutgoing Data { get; private set; }
    }

    public abstract class ViewModelBase<TViewModel> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises a view-model event for its subscribers, if any.</summary>
        protected void Notify<TOutgoing>(EventHandler<NotificationEventArgs<TOutgoing>> handler, NotificationEventArgs<TOutgoing> e)
        {
            if (handler != null) handler(this, e);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(p => execute())
        {
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
