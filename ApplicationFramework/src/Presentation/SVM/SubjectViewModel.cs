/*
 * Pairs a read-only observable view model with a writable replay subject. OnNext, OnError and
 * OnCompleted forward straight to the subject. An optional initial-value source is piped into it
 * as well. The subject is not linked to Observable within this class. Dispose ends the
 * initial-value subscription and disposes the subject, which this instance owns from then on.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using System.Reactive.Linq;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using ApplicationFramework.Presentation.OVM;

namespace ApplicationFramework.Presentation.SVM
{
    public class SubjectViewModel<TValue> : ISubjectViewModel<TValue>
    {
        private readonly string _name;
        private readonly ISchedulers _schedulers;
        private readonly ReplaySubject<TValue> _subject;
        private readonly CompositeDisposable _subscriptions;

        public SubjectViewModel(string Name, ISchedulers Schedulers, IObservableViewModel<TValue> observableViewModel, IAsyncValue<TValue> initialValueSelector, ReplaySubject<TValue> subject)
        {
            _subscriptions = new CompositeDisposable();

            _name = Name;
            _schedulers = Schedulers;
            _subject = subject;

            Observable = observableViewModel;

            if (initialValueSelector != null)
            {
                // Only values and errors are forwarded, never completion, so the subject stays
                // open for later OnNext calls after the initial value arrives.
                initialValueSelector.Subscribe(Observer.Create<TValue>(_subject.OnNext, _subject.OnError)).DisposeWith(_subscriptions);
            }
            // This runs after the initial-value subscription is added, so disposal tears that
            // subscription down before the subject.
            _subject.DisposeWith(_subscriptions);
        }

        public IObservableViewModel<TValue> Observable
        {
            get; 
            private set;
        }
        
        public void Dispose()
        {
            _subscriptions.Dispose();
        }

        public void OnCompleted()
        {
            _subject.OnCompleted();
        }

        public void OnError(Exception error)
        {
            _subject.OnError(error);
        }

        public void OnNext(TValue value)
        {
            _subject.OnNext(value);
        }
    }
}
