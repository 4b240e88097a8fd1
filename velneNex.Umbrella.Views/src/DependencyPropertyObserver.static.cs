using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Provides a default set of  observable wrappers around a dependency object's dependency properties.
    /// </summary>
    public static class DependencyPropertyObserver<TType, TValue> where TType : FrameworkElement
    {
        /// <summary>
        /// Observes the dependency properties of the specified instance.
        /// </summary>
        public static IObservable<DependencyPropertyChanged<TValue>> Observe(TType instance, string propertyName)
        {
			// First is the hidden dependency property and Second the shared change stream for
			// this property name.
			Tuple<DependencyProperty, IObservable<DependencyPropertyChanged<TValue>>> info;

        	// The lock serialises the memoized build together with SetBinding across callers.
        	lock(_observerLock)
        	{
        		info = _buildPropertyObserver(propertyName);
				// Binds the hidden property to the instance's own property by name, so each change
				// of that property raises a change on the hidden one.
				instance.SetBinding(info.First, new System.Windows.Data.Binding(propertyName) { Source = instance, });
				return info.Second;
        	}
        }

		/// <summary>
		/// Memoized to ensure that all calls to get the same property name get the same dependency property instance
		/// </summary>
		static Func<string, Tuple<DependencyProperty, IObservable<DependencyPropertyChanged<TValue>>>> _buildPropertyObserver = BuildPropertyObserver;
		static object _observerLock = new object();

		static DependencyPropertyObserver()
		{
			// Memoizing makes each property name register its hidden property only once per TType,
			// since WPF refuses a second registration under the same name and owner.
			_buildPropertyObserver = _buildPropertyObserver.AsMemoized();
		}

		static Tuple<DependencyProperty, IObservable<DependencyPropertyChanged<TValue>>> BuildPropertyObserver(string propertyName)
		{
			DependencyProperty property = null;
			// Create's subscribe function runs on Connect below, which is what assigns property
			// before the tuple is built.
			var newObservable = Observable.Create<DependencyPropertyChanged<TValue>>(observer =>
			{
				// The registered name is propertyName + "ObservableBindingProperty", e.g. "Width"
				// becomes "WidthObservableBindingProperty" on TType.
				property = DependencyProperty.Register(propertyName + "ObservableBindingProperty", typeof(TValue), typeof(TType),
													   new PropertyMetadata((obj, args) => observer.OnNext(new DependencyPropertyChanged<TValue>
													   {
														   NewValue = args.NewValue is TValue ? (TValue)args.NewValue : default(TValue),
														   OldValue = args.OldValue is TValue ? (TValue)args.OldValue : default(TValue),
														   Sender = obj
													   })));
				return Actions.Null.ToDisposable();
			});
			// Publish with an immediate Connect runs Create once, so there is a single
			// registration and all later subscribers share that one callback.
			var observable = newObservable.Publish();
			observable.Connect();
			return new Tuple<DependencyProperty, IObservable<DependencyPropertyChanged<TValue>>>{First = property, Second = observable};
		}
    }
}
