/*
 * Turns a configured source into a view model that remembers its latest value. On construction it
 * runs the subscribe behavior against the source selector and passes each notification through the
 * state selector. Each value or error is then pushed into a one-item replay subject. Observers
 * subscribe to that subject and see plain values rather than value contexts, so a late subscriber
 * at once receives the most recent value.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Presentation.OVM
{
    internal class ObservableViewModel<TValue> : IObservableViewModel<TValue>
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly ReplaySubject<IValueContext<TValue>> _value;
        private readonly IObservableViewModelCreationParameters<TValue> _parameters;

        public ObservableViewModel(IObservableViewModelCreationParameters<TValue> parameters)
        {
            _parameters = parameters;
            // The buffer size of 1 keeps only the newest value. Replayed and live items are
            // delivered on the thread-pool scheduler rather than on the producer's thread.
            _value = new ReplaySubject<IValueContext<TValue>>(1, _parameters.Schedulers.ThreadPool);

            // The source is subscribed eagerly here, so SourceSelector and SubscribeBehavior must
            // already be set when the view model is constructed.
            Subscribe();
        }

        private void Subscribe()
        {
            // Values and errors pass, each through the state selector, so subscribers get the
            // source's error. A completion of the source never reaches _value; subscribers simply
            // stop receiving values.
            Observable.Create<IValueContext<TValue>>(observer => _parameters.SubscribeBehavior(_parameters.SourceSelector, observer))
                                .Materialize()
                                .Where(n => n.Kind != NotificationKind.OnCompleted)
                                .Select(value => Notification.CreateOnNext(new { State = _parameters.StateSelector(value), Notification = value }))
                                .Do(_ => {  })
                                .Select(n => n.Value.Notification)
                                .Dematerialize()
                                .Subscribe(_value)
                                .DisposeWith(_subscriptions); 
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }

        public IDisposable Subscribe(IObserver<TValue> observer)
        {
            // Late subscribers get the buffered value and, after a source error, that error as
            // well.
            return _value.Select(v => v.Value).Subscribe(observer);
        }
    }
}
