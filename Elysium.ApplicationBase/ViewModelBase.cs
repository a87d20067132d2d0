using System.ComponentModel;
using System;
using System.Windows.Input;

namespace Elysium.ApplicationBase
{
    /// <summary>
    /// Base of every view model: a display name and property change notification.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public virtual string DisplayName { get; protected set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A view model shown in a window of its own, which it asks to close.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        public event EventHandler RequestClose;

        protected void OnRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A command with the text of the control that runs it.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        public CommandViewModel(string displayName, ICommand command)
        {
            DisplayName = displayName;
            Command = command;
        }

        public ICommand Command { get; protected set; }
    }
}
