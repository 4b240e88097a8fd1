using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Web.Query.Cache;
using System.Reflection;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
  /// <summary>
  /// Manages the various display states for an asynchronous value and its conversion to a display value.
  /// </summary>
  /// <typeparam name="TSource">A type of DTO to be loaded.  This is used solely to type-check the async factory.</typeparam>
  /// <typeparam name="TResult">A type of display value.</typeparam>
  [DebuggerDisplay("AVVM '{Name}' #{InstanceNo}")]
	public sealed class AsyncValueViewModel<TSource, TResult> : IAsyncValueViewModel<TResult>, IDisposable where TSource : class
	{
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Fields

    /// <summary>
    /// Backing store for CurrentState; the Fetch command reads it directly to choose its gate's
    /// initial status.
    /// </summary>
    private AsyncValueDataState _currentState;

    private readonly string _name;

    /// <summary>
    /// Called with the latest dependency value, or null when there is none, to build the source
    /// stream for each fetch.
    /// </summary>
    private readonly Func<object, IAsyncValue<TSource>> _asyncValueFactory;

    private readonly IAsyncValueViewModel _dependency;

    private readonly IScheduler _fetchScheduler;

    private readonly Func<TResult, bool> _isEmptyPredicate;

    private readonly ISchedulers _schedulers;

    private readonly Func<TSource> _startingDataSelector;

    private readonly bool _startingDataIsFinal;

    private readonly TimeSpan? _autoFetchDelayOnInitialized;

    private readonly TimeSpan? _autoRefreshDelay;

    private readonly Func<TSource, TResult> _toResult;

    private readonly IInitializationGate _initGate;

    private readonly CachePolicy _refreshCachePolicy;

    private IDisposable _currentSubscription;

    private readonly CompositeDisposable _disposables = new CompositeDisposable();

		/// <summary>
		/// Last value pushed by the dependency; it becomes the factory argument of every later
		/// fetch.
		/// </summary>
		private object _lastDependencyValue;

    /// <summary>
    /// Once true, the Fetch command fetches this value itself instead of executing the dependency's
    /// Fetch command.
    /// </summary>
    private bool _dependencyValuePresent;

    /// <summary>
    /// Set when any non-empty result arrives and never reset, so it stays true across refreshes and
    /// later fetches.
    /// </summary>
    private bool _gotFirstValue;

    /// <summary>
    /// Used as the cache transaction age only for cache-only reads made before the first value
    /// arrives.
    /// </summary>
    private readonly TimeSpan? _cacheOnlyMaxAge;

    private bool _disposed;

    private ICommand fetch;

    private IObservable<Unit> _refreshTrigger;

    /// <summary>
    /// Replay subjects of size one, so a view that subscribes late still receives the current state
    /// and value.
    /// </summary>
    private readonly ISubject<AsyncValueDataState> _state;

    private readonly ISubject<ValueContext> _value;

    private readonly ISubject<Exception> _error = new Subject<Exception>();

    #endregion

    internal AsyncValueViewModel(
      string name,
      Func<object, IAsyncValue<TSource>> asyncValueFactory,
      IAsyncValueViewModel dependency,
      Func<TResult, bool> isEmptyPredicate,
      ISchedulers schedulers,
      Func<TSource> startingDataSelector,
      bool startingDataIsFinal,
      TimeSpan? autoFetchDelayOnInitialized,
      Func<TSource, TResult> toResult,
      IInitializationGate initGate,
      bool startFromCache,
      bool showErrorWhenValuePresent,
      TimeSpan? cacheOnlyMaxAge,
      TimeSpan? autoRefreshDelay,
      CachePolicy refreshCachePolicy,
      IObservable<Unit> refreshTrigger)
    {
      InstanceNo = _nextInstanceNo++;

      if (asyncValueFactory == null) throw new ArgumentNullException("asyncValueFactory");
      // A dependency only drives fetches in automatic mode, so a null delay means manual mode,
      // which cannot be combined with a dependency.
      if (!autoFetchDelayOnInitialized.HasValue && dependency != null)
        throw new NotSupportedException("Manual Refresh mode with a dependency is not supported by AVVM (yet).");

      _name = name ?? "Unnamed";
      _asyncValueFactory = asyncValueFactory;
      _dependency = dependency;
      _fetchScheduler = schedulers.ThreadPool;
      _isEmptyPredicate = isEmptyPredicate;
      _schedulers = schedulers;
      _startingDataSelector = startingDataSelector;
      _startingDataIsFinal = startingDataIsFinal;
      _autoFetchDelayOnInitialized = autoFetchDelayOnInitialized;
      _toResult = toResult;
      _initGate = initGate;
      _cacheOnlyMaxAge = cacheOnlyMaxAge;
      _autoRefreshDelay = autoRefreshDelay;
      _startFromCache = startFromCache;
      _refreshCachePolicy = refreshCachePolicy;
      _showErrorWhenValuePresent = showErrorWhenValuePresent;
      _refreshTrigger = refreshTrigger;
      
      // Both subjects are disposed with _disposables, after which pushing to them can throw; the
      // CurrentState setter handles this for _state.
      _state = new ReplaySubject<AsyncValueDataState>(1, schedulers.ThreadPool)
        .DisposeWith(_disposables);
      _value = new ReplaySubject<ValueContext>(1, schedulers.ThreadPool)
        .DisposeWith(_disposables);

      // Publishes the first state, so State observers always start from NotInitialized.
      CurrentState = AsyncValueDataState.NotInitialized;
		}

    public AsyncValueDataState CurrentState
    {
      get { return _currentState; }
      private set
      {
        _currentState = value;
        // Once Dispose has released _state, any later state change (for example, from a scheduled
        // fetch that is still finishing) only logs a warning.
        try
        {
          _state.OnNext(value);
        }
        catch (ObjectDisposedException ode) {
          _log.Warn("AVVM state changed after disposed.", ode);
        }

        if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} state={1}", Name, value);
      }
    }

    public ICommand Fetch
    {
      get
      {
        return Lazy.Get(ref fetch, () =>
        {
          // The command can execute only while the state is not Waiting and the external
          // initialization gate allows it; the state part of the gate starts closed if the current
          // state is already Waiting.
          var gate = CompositeInitializationGate.Build(
            _state
              .Select(state => !state.IsWaiting())
              .ToGate(_currentState.IsWaiting() ? GateStatus.Closed : GateStatus.Opened),
            _initGate
          );

          var c = new ReactiveCommand<object>(_schedulers, gate.ToObservable().Select(state => state == GateStatus.Opened || state == GateStatus.Destroyed),
                _ =>
                {
                  // Until the dependency has produced a value there is nothing to pass to the
                  // factory, so the dependency is asked to fetch; its value then triggers this
                  // fetch through the ViewInitialized subscription.
                  if (_dependency == null || _dependencyValuePresent)
                  {
                    InvokeFetch(false, CachePolicy.NoCache);
                  }
                  else
                  {
                    if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} Explicit execute", Name);
                    _dependency.Fetch.Execute(null);
                  }
                },
                Actions<Exception>.Null
                );

          return c.DisposeWith(_disposables);
        });
      }
    }

    private void _fetch(CachePolicy cachePolicy)
		{
      // Only one source subscription is live at a time; disposing the old one runs its Finally
      // handler before the new fetch starts.
      if (_currentSubscription != null)
      {
        _currentSubscription.Dispose();
        _currentSubscription = null;
      }

			if (cachePolicy == CachePolicy.CacheOnly)
			{
        if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} subscribe CacheOnly", Name);

        // Example: before any value has arrived, with a maximum age of five minutes, only cache
        // entries at most that old count; after a first value the age is null and the cache result
        // becomes a preview.
        var ttl = _gotFirstValue ? null : _cacheOnlyMaxAge;

        using (new QueryCacheTransaction(CachePolicy.CacheOnly, ttl))
        {
          IAsyncValue<TSource> src;
          using (Performance.Measure(Name + ".CacheOnly.Build"))
          {
            src = _asyncValueFactory(_lastDependencyValue);
          }

					using (Performance.Measure(Name + ".CacheOnly.Subscribe"))
					{
            _currentSubscription = src
              .Select(x => _toResult(x))
              .Finally(() =>
              {
								// Finally runs on completion, error or disposal. With a maximum
								// age in force, a state that counts as completed ends the cycle;
								// otherwise the refresh load follows.
								if (_disposed || (ttl != null && CurrentState.IsCompleted()))
								{
									return;
								}
								// This goes back through _fetch, so a pending starting value still
								// takes precedence over the network load.
								if (_dependency == null)
								{
									// No dependency : whether there is an initial value or not, we refresh now
									using (Performance.Measure(Name + ".NoCache"))
									{
										_fetch(CachePolicy.NoCache);
									}
									return;
								}

								//// A cache only async value didn't push anything and we didn't subscribe to anything
								// so no refresh was sent.
								if (CurrentState == AsyncValueDataState.Waiting)
								{
									if (_log.IsDebugEnabled) _log.DebugFormat("AVVM subscription canceled.");
									CurrentState = AsyncValueDataState.Initialized;
								}
							})
              .Subscribe(
              next =>
              {
                // A non-null age means the cache result is treated as final: it sets Empty or
                // ValuePresent instead of waiting for a refresh.
                if (ttl != null)
                {
                  if (_isEmptyPredicate != null && _isEmptyPredicate(next))
                  {
                    _value.OnNext(new ValueContext(null));
                    CurrentState = AsyncValueDataState.Empty;
                  }
                  else
                  {
                    _gotFirstValue = true;
                    _value.OnNext(new ValueContext(next));
                    CurrentState = AsyncValueDataState.ValuePresent;
                    _startingData = null;

                    // Without a dependency, the periodic refresh is scheduled from here; with one,
                    // the delay is applied in ViewInitialized when the dependency pushes a value.
                    if (_autoRefreshDelay != null && _dependency == null)
                    {
                      _fetchScheduler.Schedule(_autoRefreshDelay.Value, () =>
                        {
                          CurrentState = AsyncValueDataState.Refreshing;
                          using (Performance.Measure(Name + ".NoCache"))
                          {
                            _fetch(CachePolicy.NoCache);
                          }
                        })
                        .DisposeWith(_disposables);
                    }
                  }
                }
                else
                {
                  // With no age limit, the cache result is only a preview: an empty one keeps the
                  // view Waiting, and a real one is shown while the state stays Refreshing.
                  if (_isEmptyPredicate != null && _isEmptyPredicate(next))
                  {
                    CurrentState = AsyncValueDataState.Waiting; // Continue waiting for refresh
                  }
                  else
                  {
                    _startingData = null; // Not used anymore
                    _gotFirstValue = true;
                    _value.OnNext(new ValueContext(next));
                    CurrentState = AsyncValueDataState.Refreshing; // Currently, we wait for NoCache stream
                  }
                }
              },
              error =>
              {
                // A failed cache read is not shown as an error; the state returns to Waiting for
                // the refresh that Finally starts.
                CurrentState = AsyncValueDataState.Waiting;
              },
              () =>
              {
                // If the cache read produced nothing and nothing else has moved the state to
                // Refreshing, the view keeps Waiting.
                if (!_gotFirstValue && CurrentState != AsyncValueDataState.Refreshing)
                {
                  CurrentState = AsyncValueDataState.Waiting;
                }
              });
					}
        }
			}

      else if (_startingData != null)
			{
        // The starting value is pushed unconverted, as the source type rather than through the
        // conversion delegate.
        if (CurrentState != AsyncValueDataState.ValuePresent) // it could already be ValuePresent if launched from ViewInitialized
        {
          _value.OnNext(new ValueContext(_startingData));
          CurrentState = AsyncValueDataState.ValuePresent;
        }
        
        // A final starting value ends the fetch here; otherwise a cache-only read follows, and
        // clearing _startingData first keeps that read from coming back into this branch.
        if (_startingDataIsFinal == false)
				{
					_fetchScheduler.Schedule(() =>
						{
							CurrentState = AsyncValueDataState.Refreshing;
							_startingData = null; // used only once
							using (Performance.Measure(Name + ".CacheOnly"))
							{
								_fetch(CachePolicy.CacheOnly);
							}
						})
						.DisposeWith(_disposables);
				}
			}

		  else
      {
        if(_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} subscribe NoCache", Name);

        // This is the refresh path, so it runs under the configured refresh cache policy rather
        // than a fixed no-cache policy. Its value contexts carry that policy so that dependents
        // can choose their own policy.
        using (new QueryCacheTransaction(_refreshCachePolicy, null))
        {
          IAsyncValue<TSource> src;
          using (Performance.Measure(Name + ".NoCache.Build"))
          {
            src = _asyncValueFactory(_lastDependencyValue);
          }

          using (Performance.Measure(Name + ".NoCache.Subscribe"))
          {
            _currentSubscription = src
              .Select(x => _toResult(x))
              .Finally(() =>
              {
                // A subscription disposed or finished while still Refreshing, for example, one
                // replaced by a newer fetch, returns the state to Initialized.
                if (CurrentState == AsyncValueDataState.Refreshing)
                {
                  if (_log.IsDebugEnabled) _log.DebugFormat("AVVM subscription canceled (nocache).");
                  CurrentState = AsyncValueDataState.Initialized;
                }
              })
              .Subscribe(
                next =>
                {
                  if (_isEmptyPredicate != null && _isEmptyPredicate(next))
                  {
                    _value.OnNext(new ValueContext(null, _refreshCachePolicy));
                    CurrentState = AsyncValueDataState.Empty;
                  }
                  else
                  {
                    _gotFirstValue = true;
                    _value.OnNext(new ValueContext(next, _refreshCachePolicy));
                    CurrentState = AsyncValueDataState.ValuePresent;
                  }
                },
                error =>
                {
                  // Once a value has been shown, a failed refresh keeps that value and state
                  // unless the model is configured to show errors anyway.
                  if (_gotFirstValue && !_showErrorWhenValuePresent)
                  {
                    if (_log.IsDebugEnabled) _log.DebugFormat("Ignoring error, displaying existing value");
                    CurrentState = AsyncValueDataState.ValuePresent; // Revert to previous value
                  }
                  else
                  {
                    _error.OnNext(error);
                    CurrentState = AsyncValueDataState.Error;
                  }
                },
                () =>
                {
                  // A load that completes without any value, and with no earlier value, shows as
                  // Empty with a null value.
                  if (!_gotFirstValue)
                  {
                    _value.OnNext(new ValueContext(null, _refreshCachePolicy));
                    CurrentState = AsyncValueDataState.Empty;
                  }
                });
          }
        }
      }
		}

    public IObservable<AsyncValueDataState> State 
    {
      get { return _state; }
    }

    public IObservable<ValueContext> Value
    {
      get { return _value; }
    }

    public IObservable<Exception> Error
    {
      get { return _error; }
    }

    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// Empties the displayed value without cancelling the current subscription; a later push from
    /// it can refill the value.
    /// </summary>
    public void Clear()
    {
      _value.OnNext(new ValueContext(null));
      CurrentState = AsyncValueDataState.Empty;
    }

    void IAsyncValueViewModel.ViewInitialized()
    {
      // The lock makes the NotInitialized to Initialized transition happen only once; every later
      // call returns without starting anything.
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (CurrentState != AsyncValueDataState.NotInitialized)
          return;
        CurrentState = AsyncValueDataState.Initialized;
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }

      // The starting value is read after that transition but before any fetch, so InvokeFetch
      // already counts it as a present value and shows Refreshing instead of Waiting.
      if (_startingDataSelector != null) {
        _startingData = _startingDataSelector();
      }

      Action inner =
        () =>
        {
          if (_disposed) return;

          if (_dependency != null)
          {
            // Every dependency value triggers a fetch. Refreshed values wait for the auto-refresh
            // delay when one is set, while cache-only values fetch at once with the same cache
            // policy.
            _dependency.Value
              .Subscribe(x =>
                {
                  _lastDependencyValue = x.Value;
                  _dependencyValuePresent = true;
                  if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} InvokeFetch from dependency", Name);
                  if (_autoRefreshDelay != null && x.CachePolicy != CachePolicy.CacheOnly)
                  {
                    _fetchScheduler.Schedule(_autoRefreshDelay.Value, () => InvokeFetch(false, x.CachePolicy))
                      .DisposeWith(_disposables);
                  }
                  else
                  {
                    InvokeFetch(false, x.CachePolicy);
                  }
                })
                .DisposeWith(_disposables);
            // Only the dependency's Empty, Waiting and Refreshing states are mirrored here; its
            // ValuePresent and Error states leave this state as it is.
            _dependency.State.Subscribe(x =>
            {
              switch (x)
              {
                case AsyncValueDataState.Empty:
                case AsyncValueDataState.Waiting:
                case AsyncValueDataState.Refreshing:
                  CurrentState = x;
                  break;
              }
            }).DisposeWith(_disposables);

            // The dependency is initialized only after both subscriptions exist, so its pushes
            // from then on reach this model.
            _dependency.ViewInitialized();
          }
          else if (_autoFetchDelayOnInitialized != null)
          {
            // Without a dependency and without an initial delay, nothing is fetched here; fetching
            // is then left to the Fetch command or the refresh trigger.
            if (_startFromCache) InvokeFetch(true, CachePolicy.CacheOnly);
            else InvokeFetch(true, CachePolicy.NoCache);
          }
        };

      // Each trigger signal executes the Fetch command, so its gate and dependency handling apply.
      if (_refreshTrigger != null)
      {
        _refreshTrigger.Subscribe(_ => Fetch.Execute(null))
          .DisposeWith(_disposables);
      }

      // If the gate is closed, starting waits until it opens; the refresh trigger above is
      // subscribed either way.
      if(_initGate != null && _initGate.IsClosed())
      {
        _initGate.OnOpened(() => inner());
      }
      else
      {
        inner();
      }
    }

		private void InvokeFetch(bool onInitialization, CachePolicy cachePolicy)
		{
      if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} InvokeFetch({1}, {2})", Name, onInitialization, cachePolicy);

      // The Waiting or Refreshing choice is made when InvokeFetch is called, not when the
      // scheduled work runs.
      var gotValue = _gotFirstValue || _startingData != null;

      var fetchingState = gotValue ? AsyncValueDataState.Refreshing : AsyncValueDataState.Waiting;
			
      // onInitialization is only passed as true when an initial delay is set, so reading its Value
      // is guarded by that.
      if (onInitialization && !_disposed)
			{
				_fetchScheduler
          .Schedule(_autoFetchDelayOnInitialized.Value,
            () =>
            {
              // If the gate closed while the delay ran, the whole call is repeated after the gate
              // opens, so the delay starts again.
              if (_initGate != null && _initGate.IsClosed())
              {
                _initGate.OnOpened(() => InvokeFetch(true, cachePolicy));
                return;
              }
              
              if (_log.IsDebugEnabled) _log.DebugFormat("AVVM.{0} Fetch scheduled", Name);

              CurrentState = fetchingState;
              using (Performance.Measure(Name + "." + cachePolicy))
              {
                _fetch(cachePolicy);
              }
            })
          .DisposeWith(_disposables);
			}
			else
			{
        // Scheduled work is added to _disposables, so Dispose cancels fetches that have not
        // started yet.
        _fetchScheduler
          .Schedule(() => 
            {
              CurrentState = fetchingState;
              using (Performance.Measure(Name + "." + cachePolicy))
              {
                _fetch(cachePolicy);
              }
            })
          .DisposeWith(_disposables);
			}
		}

    public void Dispose()
    {
      if (_disposed)
      {
        return;
      }
      _disposed = true;
      if (_log.IsDebugEnabled) _log.DebugFormat("Disposing AVVM");

      // NotInitialized is published before _state completes, so observers see that as the final
      // state.
      CurrentState = AsyncValueDataState.NotInitialized;
      _currentSubscription.SafeDispose();
      _currentSubscription = null;

      _state.OnCompleted();
      // This also disposes the Fetch command, the replay subjects, the dependency subscriptions
      // and any pending scheduled fetches or refreshes.
      _disposables.Dispose();
    }

    public bool IsDisposed
    {
      get { return _disposed; }
    }

    /// <summary>
    /// When set, _fetch pushes this value before loading; it is cleared once a real value arrives
    /// or once the follow-up cache read is scheduled.
    /// </summary>
    private TSource _startingData;
    private bool _startFromCache;
    private bool _showErrorWhenValuePresent;

    /// <summary>
    /// Shared across all instances; each constructor takes the next number for InstanceNo, which
    /// the debugger display shows.
    /// </summary>
    private static long _nextInstanceNo = 1;
    public readonly long InstanceNo;
	}
}
