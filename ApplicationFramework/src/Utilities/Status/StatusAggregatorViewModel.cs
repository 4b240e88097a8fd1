/*
 * Combines many progress sources into two bindable flags, IsBusy and IsLocating, and one merged
 * error stream. Sources come from AddProgressSource or automatically from command providers and
 * async value view model providers that share this instance's schedulers. Each source gets a
 * ProgressSourceObserver, which adds itself to or removes itself from the busy and locating
 * dictionaries under a lock on this instance; the flags are then updated on the dispatcher
 * scheduler. AddBehavior accumulates error actions and exception types from builders. Dispose
 * completes the error stream and ends the tracked subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Services.Messaging;

namespace ApplicationFramework.Utilities.Status
{
    public class StatusAggregatorViewModel : Bindable, IStatusAggregator
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(StatusAggregatorViewModel).FullName);

        [Obsolete("Use AddBehavior with builder.GenericMessageBoxOnError()")]
        public string GenericErrorMessage { get; set; }

        [Obsolete("Use AddBehavior with builder.GenericMessageBoxOnError()")]
        public string GenericErrorTitle { get; set; }

        public ErrorMessageText GenericErrorText { get; set; }

        public string NoNetworkErrorMessage { get; set; }

        public string NoNetworkErrorTitle { get; set; }

        /// <summary>
        /// This stays null until the first AddBehavior call builds it.
        /// </summary>
        private ICollection<Func<Exception, ErrorMessageText>> ErrorActions { get; set; }

        private ICollection<Type> NoMessageBoxExceptions { get; set; }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                SetValue(() => IsBusy, ref _isBusy, value);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool IsLocating
        {
            get
            {
                return _isLocating;
            }

            private set
            {
                SetValue(() => IsLocating, ref _isLocating, value);
            }
        }

        /// <summary>
        /// Both dictionaries serve as sets: the values are always null, and a key means that
        /// observer's latest state was Busy, or Locating for the second one.
        /// </summary>
        private readonly Dictionary<ProgressSourceObserver, object> _busyList = new Dictionary<ProgressSourceObserver, object>();
        private readonly Dictionary<ProgressSourceObserver, object> _locatingList = new Dictionary<ProgressSourceObserver, object>();
        private bool _isBusy;
        private bool _isLocating;
        /// <summary>
        /// Every source's errors are pushed into this single subject, which Errors exposes
        /// directly.
        /// </summary>
        private ISubject<Exception> _errors = new Subject<Exception>();
        /// <summary>
        /// Holds the provider watchers from Register and, when mustDispose is set, the per-source
        /// subscriptions.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly ISchedulers _schedulers;

        public StatusAggregatorViewModel(Action<Exception> onError, ISchedulers schedulers, IMessagingService messagingService = null)
        {
            _schedulers = schedulers;

            GenericErrorMessage = "A network error occured. Unable to reach the server.";
            GenericErrorTitle = "An error occured";
            // The strings are copied into a new object, so setting GenericErrorMessage or
            // GenericErrorTitle later does not change GenericErrorText.
            GenericErrorText = new ErrorMessageText {Title = GenericErrorTitle, Message = GenericErrorMessage};

            NoNetworkErrorMessage = "This app requires a network connection, but no connection was detected.";
            NoNetworkErrorTitle = "No network connection";

            Register();
        }

        /// <summary>
        /// Each call starts from a fresh builder and appends its lists to the existing ones, so two
        /// calls that each add one error action leave two actions. The builder's GenericMessage is
        /// handed to Maybe, which can replace GenericErrorText.
        /// </summary>
        public void AddBehavior(Func<IStatusAggregatorBuilder, IStatusAggregatorBuilder> vmFactory)
        {
            IStatusAggregatorBuilder builder = new StatusAggregatorBuilder();
            builder = vmFactory(builder);
            ErrorActions = (ErrorActions ?? new List<Func<Exception, ErrorMessageText>>()).Concat(builder.ErrorActions).ToList();
            NoMessageBoxExceptions = (NoMessageBoxExceptions ?? new List<Type>()).Concat(builder.NoMessageBoxExceptions).ToList();
            builder.GenericMessage.Maybe(m => GenericErrorText = m);
        }

        public void AddProgressSource(IProgressSource source, bool mustDispose = false)
        {
            var progressSourceObserver = new ProgressSourceObserver(this, source);
            IDisposable stateChanged = source.StateChanged.Subscribe(progressSourceObserver);

            // Both a value and an error from the source's error stream mark that source Idle
            // before forwarding the exception, so a failing operation does not leave its busy
            // entry behind.
            IDisposable errors = source.Errors.Subscribe(
                ex =>
                    {
                        progressSourceObserver.OnNext(ProgressState.Idle);
                        _errors.OnNext(ex);
                    },
                ex =>
                    {
                        progressSourceObserver.OnNext(ProgressState.Idle);
                        _errors.OnNext(ex);
                    });

            // Without mustDispose the two subscriptions are not tracked and last until the source
            // streams end; RegisterAggregator always passes false.
            if (mustDispose)
            {
                stateChanged.DisposeWith(_subscriptions);
                errors.DisposeWith(_subscriptions);
            }
        }

        #region IProgressSource Members

        public IObservable<ProgressState> StateChanged
        {
            get
            {
                // Each IsBusy change notification re-reads the property and maps it to Busy or
                // Idle.
                return this.ObserveProperty(() => IsBusy).Select(_ => IsBusy ? ProgressState.Busy : ProgressState.Idle);
            }
        }

        public IObservable<Exception> Errors
        {
            get
            {
                return _errors;
            }
        }

        #endregion

        public void Dispose()
        {
            // Completing the subject first lets error subscribers see completion before the
            // watched subscriptions are torn down.
            _errors.OnCompleted();
            _subscriptions.Dispose();
        }

        /// <summary>
        /// The providers are filtered to those holding this same ISchedulers instance. An error in
        /// either watch is logged and ends that watch.
        /// </summary>
        private void Register()
        {
            // Watch for new command providers
            CommandProvider2Extension.CreatedProviders.Where(p => p.Schedulers == _schedulers)
                .SelectMany(a => a.NewRegisteredCommands)
                .Subscribe(a => RegisterAggregator(a), e => _log.Error(e)).DisposeWith(_subscriptions);

            // Watch for new wrapped view models
            AsyncValueViewModelExtension.CreatedProviders.Where(p => p.DefaultSchedulers == _schedulers)
                .SelectMany(a => a.RegisteredViewModels)
                .Subscribe(a => RegisterAggregator(a), e => _log.Error(e)).DisposeWith(_subscriptions);
        }

        private void RegisterAggregator(IAsyncValueViewModel avvm)
        {
            var aggregator = new AsyncValueViewModelProgressSourceDecorator(avvm, _schedulers);
            AddProgressSource(aggregator);
        }

        private void RegisterAggregator(IAsyncCommand2 command)
        {
            var aggregator = new CommandProgressSourceDecorator(command, _schedulers);
            AddProgressSource(aggregator);
        }

        #region Combine states of watched properties

        /// <summary>
        /// The early return skips dispatcher work for idle notifications when nothing is busy. The
        /// flag is computed inside the lock, so the value scheduled matches the dictionary at that
        /// moment: with two busy sources, the first going idle leaves IsBusy true and the second
        /// sets it false.
        /// </summary>
        private void RemoveFromBusyList(ProgressSourceObserver progressSourceObserver)
        {
            lock (this)
            {
                if (!_busyList.Any() && !IsBusy)
                {
                    return;
                }

                _busyList.Remove(progressSourceObserver);

                bool isBusy = _busyList.Any();
                _schedulers.Dispatcher.Schedule(() => IsBusy = isBusy);
            }
        }

        private void AddToBusyList(ProgressSourceObserver progressSourceObserver)
        {
            lock (this)
            {
                // A repeated Busy notification from the same source is ignored, so it schedules no
                // extra update.
                if (_busyList.ContainsKey(progressSourceObserver))
                {
                    return;
                }

                _busyList.Add(progressSourceObserver, null);

                _schedulers.Dispatcher.Schedule(() => IsBusy = true);
            }
        }

        /// <summary>
        /// Mirrors RemoveFromBusyList for the locating dictionary and IsLocating.
        /// </summary>
        private void RemoveFromLocatingList(ProgressSourceObserver progressSourceObserver)
        {
            lock (this)
            {
                if (!_locatingList.Any() && !IsLocating)
                {
                    return;
                }

                _locatingList.Remove(progressSourceObserver);

                bool isLocating = _locatingList.Any();
                _schedulers.Dispatcher.Schedule(() => IsLocating = isLocating);
            }
        }

        /// <summary>
        /// Mirrors AddToBusyList for the locating dictionary and IsLocating.
        /// </summary>
        private void AddToLocatingList(ProgressSourceObserver progressSourceObserver)
        {
            lock (this)
            {
                if (_locatingList.ContainsKey(progressSourceObserver))
                {
                    return;
                }

                _locatingList.Add(progressSourceObserver, null);

                _schedulers.Dispatcher.Schedule(() => IsLocating = true);
            }
        }

        #endregion

    #region Nested type: ProgressSourceObserver

    /// <summary>
    /// The observer instance itself is the dictionary key; the source argument is not stored.
    /// </summary>
    private class ProgressSourceObserver : IObserver<ProgressState>
    {
            public ProgressSourceObserver(
                StatusAggregatorViewModel parent, IProgressSource source)
            {
                Parent = parent;
            }

            public StatusAggregatorViewModel Parent { get; private set; }

            /// <summary>
            /// Each state updates both dictionaries: Busy adds to busy and removes from locating,
            /// Locating does the reverse, and Idle removes from both.
            /// </summary>
            public void OnNext(ProgressState value)
            {
                // Busy state handling
                if (value == ProgressState.Busy)
                    Parent.AddToBusyList(this);
                else
                    Parent.RemoveFromBusyList(this);

                // Locating state handling
                if (value == ProgressState.Locating)
                    Parent.AddToLocatingList(this);
                else
                    Parent.RemoveFromLocatingList(this);
            }

            /// <summary>
            /// The exception is dropped here; errors reach the aggregate stream only through the
            /// source's Errors stream.
            /// </summary>
            public void OnError(Exception exception)
            {
                // Swallow errors - just...go back to idle
                OnCompleted();
            }

            public void OnCompleted()
            {
                // A finished source is treated as Idle, so it does not keep either flag set.
                OnNext(ProgressState.Idle);
            }
        }

        #endregion
    }
}
