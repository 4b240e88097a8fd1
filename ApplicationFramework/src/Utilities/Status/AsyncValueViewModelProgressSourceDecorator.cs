/*
 * Adapts an async value view model to IProgressSource: its state stream becomes Idle or a
 * configured fetching state, and its error stream is passed through unchanged.
 */
namespace ApplicationFramework.Utilities.Status
{
    using System;
    using System.Reactive.Linq;
    using velneNex.Umbrella.Concurrency;
    using velneNex.Umbrella.Presentation.Light.Extensions;

    public class AsyncValueViewModelProgressSourceDecorator : IProgressSource
    {
        private IAsyncValueViewModel _avvm;
        private readonly ProgressState _fetchingState;
        private readonly ISchedulers _schedulers;

        public AsyncValueViewModelProgressSourceDecorator(
            IAsyncValueViewModel avvm,
            ISchedulers schedulers,
            ProgressState fetchingState = ProgressState.Busy)
        {
            if (avvm == null)
            {
                throw new ArgumentNullException("avvm");
            }

            _schedulers = schedulers;
            _avvm = avvm;
            _fetchingState = fetchingState;
        }

        public IObservable<ProgressState> StateChanged
        {
            get
            {
                // Waiting states map to the fetching state, which is Busy by default, and all
                // others map to Idle. The leading Idle, emitted on the thread pool, gives each
                // subscriber a value at once. Finally clears the view model reference when a
                // subscription ends.
                return _avvm.State
                    .Select(x => x.IsWaiting() ? _fetchingState : ProgressState.Idle)
                    .StartWith(_schedulers.ThreadPool, ProgressState.Idle)
                    .Finally(() => _avvm = null);
            }
        }

        public IObservable<Exception> Errors
        {
            get
            {
                return _avvm.Error;
            }
        }
    }
}
