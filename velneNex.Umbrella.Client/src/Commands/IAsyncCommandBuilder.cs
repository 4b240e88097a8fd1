/*
 * Fluent builder contracts for commands: each call returns the builder, so settings chain. The
 * asynchronous builder follows the Begin/End pattern, with End turning the IAsyncResult into a T
 * that is passed to the observer.
 */
using System;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Client.Commands
{
    public interface IAsyncCommandBuilder<T>
    {
        IAsyncCommandBuilder<T> CanExecute(Func<IDependency<Boolean>> canExecute);
        IAsyncCommandBuilder<T> Begin(Func<AsyncCallback, object, IAsyncResult> begin);
        IAsyncCommandBuilder<T> End(Func<IAsyncResult, T> end);
        IAsyncCommandBuilder<T> Callback(IObserver<T> callback);
    }

    public interface ICommandBuilder
    {
        ICommandBuilder CanExecute(Func<IDependency<bool>> canExecute);
        ICommandBuilder Execute(Action action);
    }
}
