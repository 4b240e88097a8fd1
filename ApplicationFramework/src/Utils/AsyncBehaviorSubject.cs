/*
 * A subject that fetches its initial value lazily from an async source and lets an explicit OnNext
 * replace it. The first Subscribe starts the initial fetch unless OnNext has already come, and
 * OnNext cancels any fetch still pending. A one-item replay buffer holds the latest value, and
 * each subscriber receives only that one value before completing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Utils
{
  public class AsyncBehaviorSubject<T> : ISubject<T>, IAsyncValue<T>, IDisposable
  {
    private readonly IAsyncValue<T> _initialValue;
    private readonly ReplaySubject<T> _inner;
    private IDisposable _valueSubscription;
    private bool _hasValue;
    private bool _disposed;

    public AsyncBehaviorSubject(IAsyncValue<T> initialValue, IScheduler scheduler)
    {
      _initialValue = initialValue;
      _inner = new ReplaySubject<T>(1, scheduler);
    }

    public IObservable<T> Values => _inner;

    public void OnNext(T value)
    {
      CheckDisposed();

      // This lock, shared with Subscribe, stops a later first subscriber from starting the initial
      // fetch, so a late initial value cannot overwrite this one.
      lock (_inner)
      {
        _hasValue = true;
        _valueSubscription.SafeDispose();
        _valueSubscription = null;
      }

      _inner.OnNext(value);
    }

    public void OnError(Exception error)
    {
      CheckDisposed();
      _inner.OnError(error);
    }

    public void OnCompleted()
    {
      CheckDisposed();
      _inner.OnCompleted();
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
      lock (_inner)
      {
        if (!_hasValue)
        {
          _hasValue = true;
          _valueSubscription = _initialValue.Subscribe(_inner.OnNext, _inner.OnError);
        }
      }

      // Take(1) gives a subscriber the current value, or the next one if none has arrived yet, and
      // then completes.
      return _inner.Take(1, Scheduler.Immediate).Subscribe(observer);
    }

    private void CheckDisposed()
    {
      if (_disposed) throw new ObjectDisposedException("AsyncBehaviorSubject disposed");
    }

    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
        _valueSubscription.SafeDispose();
        _valueSubscription = null;
        _inner.SafeDispose();
      }
    }
  }
}
