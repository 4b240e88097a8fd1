/*
 * Synchronous counterpart of the asynchronous builder: ExecuteMethod takes the TParam itself
 * instead of a result, and both Build and the decorators work on plain ICommand. Executability
 * settings come as observables, a predicate on TParam and a list of commands.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;

namespace velneNex.Umbrella.Client.Commands
{
    public interface ICommandBuilder2<TParam>
    {
        Action<TParam> ExecuteMethod { get; set; }
        Action<Exception> ErrorMethod { get; set; }
        IList<ICommand> Dependencies { get; set; }
        IObservable<Boolean> CanExecuteProperty { get; set; }
        IObservable<Unit> RaiseCanExecute { get; set; }
        Func<TParam, Boolean> CanExecutePredicate { get; set; }

        IList<Func<ICommand, ICommand>> Decorators { get; set; }

        ICommand Build();
    }
}
