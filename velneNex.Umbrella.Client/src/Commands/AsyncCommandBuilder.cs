/*
 * Builds an AsyncCommand from stored delegates: CanExecute, Begin, End and Callback each store one
 * value and return the same builder for chaining, and Build combines them with the injected
 * AsyncService. Calling a setter twice keeps only the last value, and Build can be called
 * repeatedly to make separate commands.
 */
using System;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Dependencies;
using Unity;

namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// Fluent builder for AsyncCommand; set Begin and End before Build.
    /// </summary>
    public class AsyncCommandBuilder<T> : IAsyncCommandBuilder<T>
    {
        [Dependency]
        public IAsyncService AsyncService { get; set; }

        public virtual IAsyncCommand<T> Build()
        {
            // The predicate factory runs once per Build, so each command gets its own dependency.
            var c = Predicate == null ? null : Predicate();
            var cmd = new AsyncCommand<T>(AsyncService, c, BeginValue, EndValue);

            // When no callback is set, no observer is subscribed. The (T) cast throws
            // InvalidCastException if the command reports a value of another type.
            if (CallbackValue != null)
                cmd.Subscribe(new Observer<object>(x => CallbackValue.OnNext((T)x), ex => CallbackValue.OnError(ex), CallbackValue.OnCompleted));

            return cmd;
        }

        public Func<IDependency<bool>> Predicate { get; private set; }

        /// <summary>
        /// Unlike EndValue, BeginValue has a public setter, so it can be replaced without calling
        /// Begin.
        /// </summary>
        public Func<AsyncCallback, object, IAsyncResult> BeginValue { get; set; }

        public Func<IAsyncResult, T> EndValue { get; private set; }

        public IObserver<T> CallbackValue { get; set; }

        public IAsyncCommandBuilder<T> CanExecute(Func<IDependency<bool>> canExecute)
        {
            Predicate = canExecute;
            return this;
        }

        public IAsyncCommandBuilder<T> Begin(Func<AsyncCallback, object, IAsyncResult> begin)
        {
            BeginValue = begin;
            return this;
        }

        public IAsyncCommandBuilder<T> End(Func<IAsyncResult, T> end)
        {
            EndValue = end;
            return this;
        }

        public IAsyncCommandBuilder<T> Callback(IObserver<T> callback)
        {
            CallbackValue = callback;
            return this;
        }
    }
}
