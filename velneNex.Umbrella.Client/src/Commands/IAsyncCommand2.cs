using System;
using System.Windows.Input;
using System.ComponentModel;

namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// Interface that represents a command that can be bound 
    /// to the user interface.  In this case, when one of the
    /// property changes, the command will be raised so that
    /// any users of this command will be notified, such as
    /// buttons or views
    /// </summary>
    public interface IAsyncCommand2 : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value whether the command is being executed
        /// or not (asynchronously executed)
        /// </summary>
        Boolean IsExecuting { get; }
    }
}
