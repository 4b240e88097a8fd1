/*
 * Builds a DelegateCommand from a fluently configured action and an optional boolean dependency.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Commands;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Client.Commands
{
    public class CommandBuilder : ICommandBuilder
    {
        public Func<IDependency<bool>> Predicate { get; private set; }
        public Action Action { get; set; }

        public DelegateCommand<object> Build()
        {
            DelegateCommand<object> command = null;
            // The predicate factory runs once per Build, and changes to that dependency raise the
            // command's CanExecuteChanged; without a dependency the command is always enabled.
            var canExecuteDependency = Predicate == null ? null : Predicate();
            // The Action property is read when the command runs, so a later Execute call on the
            // builder changes what an already built command does.
            command = new DelegateCommand<object>(_ => Action(), _ => canExecuteDependency == null || canExecuteDependency.Value);

            if (canExecuteDependency != null)
                canExecuteDependency.PropertyChanged += (s, e) => command.RaiseCanExecuteChanged();

            return command;
        }

        public ICommandBuilder CanExecute(Func<IDependency<bool>> predicate)
        {
            Predicate = predicate;
            return this;
        }


        public ICommandBuilder Execute(Action action)
        {
            Action = action;
            return this;
        }
    }
}
