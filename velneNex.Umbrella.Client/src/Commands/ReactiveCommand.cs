using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Input;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// A "callbackless" reactive command.
    /// </summary>
    public class ReactiveCommand<TParam> : IAsyncCommand2, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISchedulers _schedulers;

        private readonly Action<TParam> _action;
        private readonly Action<Exception> _onError;
        private readonly ICommand[] _dependencies;

        private CompositeDisposable _disposables = new CompositeDisposable();
        private Func<TParam, bool> _canExecute;
        private bool _isExecuting;


        public ReactiveCommand(ISchedulers schedulers, Func<TParam, bool> canExecute, Action<TParam> action,
                                 Action<Exception> onError, params ICommand[] dependencies) 
        {
            if (canExecute == null) throw new ArgumentNullException("canExecute");
            if (action == null) throw new ArgumentNullException("action");
            if (onError == null) throw new ArgumentNullException("onError");

            _schedulers = schedulers;
            _canExecute = canExecute;
            _action = action;
            _onError = onError;
            _dependencies = dependencies;

            // CanExecute also asks every dependency, so any change in a dependency's availability
            // re-raises this command's CanExecuteChanged. With no dependencies the merged stream
            // emits nothing.
            var raiseCanExecute = dependencies.Select(command => command.ObserveCanExecute()).Merge();
            raiseCanExecute.Subscribe(_ => RaiseCanExecuteChanged(),
                                      ex =>
                                      {
                                          // A failing source disables the command and ends that
                                          // subscription, so later changes from it are no longer
                                          // heard.
                                          _canExecute = param => false;
                                          RaiseCanExecuteChanged();
                                          Log.Error("Can execute subscription failed (dependencies).", ex);
                                      })
                           .DisposeWith(_disposables);
        }

        public ReactiveCommand(ISchedulers schedulers, IObservable<bool> canExecute, Action<TParam> action,
                               Action<Exception> onError, params ICommand[] dependencies)
            : this(schedulers, param => true, action, onError, dependencies)
        {
            // DistinctUntilChanged raises only on a real change. Do stores the value before the
            // raise, so handlers that re-query CanExecute see it.
            canExecute.DistinctUntilChanged()
                      .Do(value => _canExecute = param => value)
                      .Subscribe(_ => RaiseCanExecuteChanged(),
                                 ex =>
                                 {
                                     // From here the command stays disabled, because nothing else
                                     // sets _canExecute back to true.
                                     _canExecute = param => false;
                                     RaiseCanExecuteChanged();
                                     Log.Error("Can execute subscription failed (bool).", ex);
                                 })
                      .DisposeWith(_disposables);
        }

        public ReactiveCommand(ISchedulers schedulers, IObservable<Unit> canExecuteChanged,
                                 Func<TParam, bool> canExecute, Action<TParam> action, Action<Exception> onError,
                                 params ICommand[] dependencies) : this(schedulers, canExecute, action, onError, dependencies)
        {
            canExecuteChanged.Subscribe(_ => RaiseCanExecuteChanged(),
                                        ex =>
                                        {
                                            _canExecute = param => false;
                                            RaiseCanExecuteChanged();
                                            Log.Error("Can execute subscription failed (unit).", ex);
                                        })
                             .DisposeWith(_disposables);
        }

        #region Command Members
        public bool CanExecute(object parameter)
        {
            try
            {
                // A null parameter still goes through the cast. For a value-type TParam that
                // unboxing throws, and the catch returns false.
                if (parameter == null || parameter is TParam)
                {
                    return _canExecute((TParam)parameter) && IsExecuting == false &&
                           _dependencies.All(command => command.CanExecute(parameter));
                }

                Log.Warn("Try to evaluate can execute with an invalid type parameter.");

                return false;
            } 
            catch(Exception e)
            {
                Log.Error("Fail to evaluate can execute", e);

                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // Set before the action so CanExecute answers false for the whole run, including
                // while dependencies execute.
                IsExecuting = true;

                if (parameter == null || parameter is TParam)
                {
                    _action((TParam) parameter);
                    // Dependencies run after the action with the same parameter. They are skipped
                    // when the action throws.
                    _dependencies.ForEach(command => command.Execute(parameter));
                }
                else
                {
                    // A parameter of the wrong type goes to onError instead of being thrown from
                    // Execute.
                    _onError(new InvalidCastException("Cannot cast command parameter to {0}".InvariantCultureFormat(typeof (TParam))));
                }
            }
            catch(Exception ex)
            {
                _onError(ex);
            }
            finally
            {
                // Reset after failures too, so the command becomes available again.
                IsExecuting = false;
            }
        }

        private void RaiseCanExecuteChanged()
        {
            // Marshalled to the dispatcher so WPF command sources re-query on the UI thread,
            // whatever thread changed the state.
            Scheduler.Schedule(_schedulers.Dispatcher, () => CanExecuteChanged.Raise(this, new EventArgs()));
        }

        public event EventHandler CanExecuteChanged;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsExecuting 
        {
            get { return _isExecuting; }
            private set
            {
                _isExecuting = value; 
                RaiseCanExecuteChanged();
                if (PropertyChanged != null)
                {
                    // PropertyChanged is raised synchronously on the calling thread, not through
                    // the dispatcher.
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExecuting"));
                }

            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            _disposables.SafeDispose();
            // Only the availability subscriptions end here.
            _disposables = null;
        }
        #endregion
    }

    /// <summary>
    /// Provides a reactive extension command.
    /// </summary>
    public class ReactiveCommand<TParam, TResult> : IAsyncCommand2, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Func<TParam, IAsyncValue<TResult>> _sourceGetter;
        private readonly ISchedulers _schedulers;
        private readonly ICommand[] _dependencies;
        private readonly Action<TResult> _subscriber;
        private readonly Action<Exception> _onError;

        private readonly object _gate = new object();
        private IDisposable _currentSubscription;

        private CompositeDisposable _disposables = new CompositeDisposable();         
        private Func<TParam, bool> _canExecute;
        private bool _isExecuting;

        public ReactiveCommand(ISchedulers schedulers, Func<TParam, bool> canExecute, Func<TParam, IAsyncValue<TResult>> sourceGetter,
                                 Action<TResult> subscriber, Action<Exception> onError, params ICommand[] dependencies) 
        {
            if (canExecute == null) throw new ArgumentNullException("canExecute");
            if (sourceGetter == null) throw new ArgumentNullException("sourceGetter");
            if (onError == null) throw new ArgumentNullException("onError");

            _canExecute = canExecute;
            _sourceGetter = sourceGetter;
            _dependencies = dependencies;
            // subscriber may be null. OnNext then only runs the dependencies.
            _subscriber = subscriber;
            _onError = onError;
            _schedulers = schedulers;

            var raiseCanExecute = dependencies.Select(command => command.ObserveCanExecute()).Merge();
            raiseCanExecute.Subscribe(_ => RaiseCanExecuteChanged(),
                                      ex =>
                                      {
                                          // A failing dependency stream disables the command and
                                          // ends that subscription.
                                          _canExecute = param => false;
                                          RaiseCanExecuteChanged();
                                          Log.Error("Can execute subscription failed (async - dependencies).", ex);
                                      })
                           .DisposeWith(_disposables);
        }

        public ReactiveCommand(ISchedulers scheduler, IObservable<Unit> raiseCanExecute, Func<TParam, bool> canExecute,
                                 Func<TParam, IAsyncValue<TResult>> sourceGetter, Action<TResult> subscriber, 
                                 Action<Exception> onError, params ICommand[] dependencies) : this(scheduler, canExecute, sourceGetter, subscriber, onError, dependencies)
        {
            raiseCanExecute.Subscribe(_ => RaiseCanExecuteChanged(),
                                      ex =>
                                      {
                                          _canExecute = param => false;
                                          RaiseCanExecuteChanged();
                                          Log.Error("Can execute subscription failed (async - unit).", ex);
                                      })
                           .DisposeWith(_disposables);
        }

        public ReactiveCommand(ISchedulers scheduler, IObservable<bool> canExecute, Func<TParam, IAsyncValue<TResult>> sourceGetter,
                               Action<TResult> subscriber, Action<Exception> onError, params ICommand[] dependencies)
            : this(scheduler, param => true, sourceGetter, subscriber, onError, dependencies)
        {
            // DistinctUntilChanged raises only on a real change. Do stores the value before the
            // raise, so re-queries see it.
            canExecute.DistinctUntilChanged()
                      .Do(value => _canExecute = param => value)
                      .Subscribe(_ => RaiseCanExecuteChanged(),
                                 ex =>
                                 {
                                     // Nothing else sets _canExecute back to true, so a failed
                                     // source leaves the command disabled.
                                     _canExecute = param => false;
                                     RaiseCanExecuteChanged();
                                     Log.Error("Can execute subscription failed (async - bool).", ex);
                                 })
                      .DisposeWith(_disposables);
        }

        #region Command Members

        /// <summary>
        /// The empty handler keeps the delegate non-null, so raising needs no subscriber.
        /// </summary>
        public event EventHandler CanExecuteChanged = (o, e) => {};

        public bool IsExecuting 
        {
            get { return _isExecuting; }
            // The setter is public. Changing it from outside also raises PropertyChanged and
            // CanExecuteChanged.
            set 
            {
                _isExecuting = value; 
                RaiseIsExecutingChanged();
            }
        }

        private void RaiseCanExecuteChanged()
        {
            // IsExecuting changes on thread-pool callbacks, so the event is moved to the
            // dispatcher for WPF command sources.
            Scheduler.Schedule(_schedulers.Dispatcher, () => CanExecuteChanged.Raise(this, new EventArgs()));
        }

        private void RaiseIsExecutingChanged()
        {
            if (PropertyChanged != null)
            {
                var eventArgs = new PropertyChangedEventArgs("IsExecuting");

                // The args are created once and the event is raised on the dispatcher, like
                // CanExecuteChanged.
                Scheduler.Schedule(_schedulers.Dispatcher, () => PropertyChanged(this, eventArgs));
            }

            RaiseCanExecuteChanged();
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                if (parameter == null || parameter is TParam)
                {
                    // Returns false while an execution runs and while any dependency refuses the
                    // same parameter.
                    return _canExecute((TParam)parameter) && IsExecuting == false &&
                           _dependencies.All(command => command.CanExecute(parameter));
                }

                Log.Warn("Try to evaluate can execute with an invalid type parameter.");

                return false;
            } 
            catch(Exception e)
            {
                Log.Error("Fail to evaluate can execute", e);

                return false;
            }
        }

        public void Execute(object parameter)
        {
            lock (_gate)
            {
                IsExecuting = true;

                // A new execution drops any earlier subscription, so only the latest source
                // reports.
                _currentSubscription.SafeDispose();

                IAsyncValue<TResult> source;

                try
                {
                    if (parameter == null || parameter is TParam)
                    {
                        source = _sourceGetter((TParam) parameter);
                    }
                    else
                    {
                        // A wrong parameter type becomes a failing source, so it reaches onError
                        // and resets IsExecuting like any other failure.
                        source = Observable.Throw<TResult>(new InvalidCastException("Cannot cast command parameter to {0}".InvariantCultureFormat(typeof (TParam)))).AsAsyncValue();
                    }
                }
                catch(Exception ex)
                {
                    // A throwing sourceGetter is turned into a failing source instead of escaping
                    // Execute.
                    source = Observable.Throw<TResult>(ex).AsAsyncValue();
                }

                // Callbacks run on the thread pool, not the UI thread. OnNext, OnError and
                // OnCompleted clear state under the same lock, so they cannot clear it before this
                // assignment.
                _currentSubscription = source.ObserveOn(_schedulers.ThreadPool).Subscribe(OnNext, OnError, OnCompleted);
            }
        }

        private void OnNext(TResult value)
        {
            try
            {
                if (_subscriber != null)
                {
                    _subscriber(value);
                }

                // Dependencies receive the result value, not the command parameter.
                _dependencies.ForEach(d => d.Execute(value));
            }
            catch (Exception ex)
            {
                _onError(ex);
            }
            finally
            {
                // Each value ends the execution. With several values, state is reset after each one.
                lock (_gate)
                {
                    _currentSubscription = null;
                    IsExecuting = false;
                }
            }
        }

        private void OnCompleted()
        {
            lock (_gate)
            {
                // A value arriving first has already cleared the state. This branch handles a
                // source that completes without any value.
                if (_currentSubscription != null) 
                {
                    _currentSubscription = null;
                    IsExecuting = false;                    
                }
            }
        }

        private void OnError(Exception exp)
        {
            // onError runs before the reset, outside the lock, while IsExecuting is still true.
            _onError(exp);

            lock (_gate)
            {
                _currentSubscription = null;
                IsExecuting = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            _disposables.SafeDispose();
            _disposables = null;
        }
        #endregion
    }
}
