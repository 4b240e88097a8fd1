/*
 * Supplies the default delegates an observable view model is built with. Subscribe calls the
 * source factory, wraps each emitted value in a private ValueContext and forwards it to the
 * observer. StateSelector turns a notification into a state label.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ApplicationFramework.Presentation.OVM.Behaviors
{
    public class DefaultObservableBehavior<TSource>
    {
        public DefaultObservableBehavior(velneNex.Umbrella.Presentation.Light.ViewModelBase viewModel)
        {
            Subscribe = (source, observer) => source()
                .Select(a => new ValueContext(a))
                .Subscribe(observer);

            // Completions fall into "unknown". ObservableViewModel drops OnCompleted notifications
            // before it calls this selector, so in practice only "error" and "value" occur there.
            StateSelector = value => value.Kind == NotificationKind.OnError
                    ? "error"
                    : value.Kind == NotificationKind.OnNext 
                        ? "value"
                        : "unknown";
        }


        public Func<Func<IObservable<TSource>>, IObserver<IValueContext<TSource>>, IDisposable> Subscribe { get; private set; }

        public Func<Notification<IValueContext<TSource>>, string> StateSelector { get; private set; }


        private class ValueContext : IValueContext<TSource>
        {
            public ValueContext(TSource value)
            {
                Value = value;
            }

            public TSource Value { get; private set; }
        }        
    }
}
