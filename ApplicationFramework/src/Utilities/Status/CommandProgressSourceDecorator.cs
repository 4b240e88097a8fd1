/*
 * Adapts an async command to IProgressSource, reporting Busy while the command executes and Idle
 * otherwise, with an error stream that carries no errors.
 */
using System;
using System.Reactive.Linq;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Utilities.Status
{
    public class CommandProgressSourceDecorator : IProgressSource
    {
        public CommandProgressSourceDecorator(IAsyncCommand2 command, ISchedulers schedulers)
        {
            this.command = command;
            _schedulers = schedulers;
        }

        #region IProgressSource Members

        public IObservable<ProgressState> StateChanged
        {
            get
            {
                // Each change notification re-reads IsExecuting. The current value is emitted
                // first, on the thread pool, so a subscriber starts with the present state.
                return command.ObserveProperty(() => command.IsExecuting).Select(_ => command.IsExecuting)
                    .StartWith(_schedulers.ThreadPool, command.IsExecuting).Select(
                        value => (value ? ProgressState.Busy : ProgressState.Idle));
            }
        }

        public IObservable<Exception> Errors
        {
            get
            {
                // The stream completes on the thread pool without emitting anything.
                return Observable.Empty<Exception>(_schedulers.ThreadPool);
            }
        }

        #endregion

        private readonly IAsyncCommand2 command;
        private readonly ISchedulers _schedulers;
    }
}
