// Replaces Prism 2's Microsoft.Practices.Composite.Presentation.Commands.CompositeCommand (only the members the code uses).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>
    /// Forwards Execute to every registered command; it can execute only when every registered
    /// command that should execute can.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A copy, so callers may enumerate it while commands are registered.
        /// </summary>
        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_registeredCommands)
                {
                    return _registeredCommands.ToList();
                }
            }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            lock (_registeredCommands)
            {
                _registeredCommands.Add(command);
            }

            // A registered command's change is a change of this composite too.
            command.CanExecuteChanged += (s, e) => OnCanExecuteChanged();
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            return RegisteredCommands.Where(ShouldExecute).All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands.Where(ShouldExecute))
            {
                command.Execute(parameter);
            }
        }

        protected virtual bool ShouldExecute(ICommand command)
        {
            return true;
        }

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
