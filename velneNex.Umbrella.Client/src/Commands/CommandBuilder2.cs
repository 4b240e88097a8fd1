/*
 * Collects settings for a parameterised reactive command and assembles it in Build. The defaults
 * give an always-true predicate and empty dependency and decorator lists, and an error handler
 * must be set before building. Build picks a ReactiveCommand constructor from the configured
 * CanExecute source, then wraps the result in each decorator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Client.Commands
{
    public class CommandBuilder2<TParam> : ICommandBuilder2<TParam>
    {
        public CommandBuilder2(ISchedulers schedulers)
        {
            Schedulers = schedulers;
            ExecuteMethod = Actions<TParam>.Null;
            CanExecuteProperty = null;
            RaiseCanExecute = null;
            CanExecutePredicate = param => true;
            Dependencies = new List<ICommand>();
            Decorators = new List<Func<ICommand, ICommand>>();
        }

        public IObservable<bool> CanExecuteProperty { get; set; }
        public IObservable<System.Reactive.Unit> RaiseCanExecute { get; set; }
        public Func<TParam, bool> CanExecutePredicate { get; set; }
        public Action<Exception> ErrorMethod { get; set; }
        public IList<ICommand> Dependencies { get; set; }
        public IList<Func<ICommand, ICommand>> Decorators { get; set; }
        public ISchedulers Schedulers { get; set; }
        public Action<TParam> ExecuteMethod { get; set; }

        public ICommand Build()
        {
            // A null error handler, dependency list or decorator list stops the build with
            // ArgumentNullException.
            if (ErrorMethod == null)
                throw new ArgumentNullException("OnError", "You cannot create command without error handler. For convenience compatibility, you can define CommandProvider2.DefaultErrorHandler.");

            if (Dependencies == null)
                throw new ArgumentNullException("Dependencies");

            if (Decorators == null)
                throw new ArgumentNullException("Decorators");

            var command = default(ICommand); 
            
            // The predicate takes precedence. Because the constructor sets an always-true
            // predicate, CanExecuteProperty is only used once CanExecutePredicate is set to null,
            // and clearing both throws.
            if (CanExecutePredicate != null)
            {
                // Dependencies are copied with ToArray, so editing the list after Build does not
                // reach the command.
                command = RaiseCanExecute != null
                              ? new ReactiveCommand<TParam>(Schedulers, RaiseCanExecute, CanExecutePredicate, ExecuteMethod, ErrorMethod, Dependencies.ToArray())
                              : new ReactiveCommand<TParam>(Schedulers, CanExecutePredicate, ExecuteMethod, ErrorMethod, Dependencies.ToArray());
            }
            else if (CanExecuteProperty != null)
            {
                command = new ReactiveCommand<TParam>(Schedulers, CanExecuteProperty, ExecuteMethod, ErrorMethod, Dependencies.ToArray());
            }
            else
            {
                throw new InvalidOperationException("Default CanExecute predicate was removed, but not replaced by another CanExecute methodology (CanExecuteProperty).");
            }

            // Decorators wrap in list order, each around the previous result: with [A, B] the
            // returned command is B(A(command)), so the last decorator is outermost.
            return Decorators.Aggregate(command, (c, decorator) => decorator(c));
        }
    }
}
