/*
 * Builds a parameterized asynchronous command from settable properties. Source turns a TParam into
 * an IAsyncValue of TResult, the result goes to ExecuteMethod and a failure to ErrorMethod. Build
 * yields an IAsyncCommand2, and each decorator takes such a command and returns one in its place.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Windows.Input;

namespace velneNex.Umbrella.Client.Commands
{
    public interface IAsyncCommandBuilder2<TParam, TResult>
    {
        Func<TParam, IAsyncValue<TResult>> Source
        {
            get;
            set;
        }

        Action<TResult> ExecuteMethod { get; set; }
        Action<Exception> ErrorMethod { get; set; }
        IList<ICommand> Dependencies { get; set; }
        IObservable<Boolean> CanExecuteProperty { get; set; }
        IObservable<Unit> RaiseCanExecute { get; set; }
        Func<TParam, Boolean> CanExecutePredicate { get; set; }

        IList<Func<IAsyncCommand2, IAsyncCommand2>> Decorators { get; set; }

        IAsyncCommand2 Build();
    }
}
