/*
 * Passes a source's items to an observer only between an element's load and its next unload. The
 * options choose whether delivery starts at once and whether each load resubscribes or shares one
 * source subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;

namespace velneNex.Umbrella.Views.Extensions
{
	public static class ObservableExtensions
	{
		/// <summary>
		/// Subscribes to the source while the FrameworkElement is loaded
		/// </summary>
		public static IDisposable SubscribeToElement<T>(this IObservable<T> source, FrameworkElement element, Action<T> onNext, Action<Exception> onError, Action onCompleted, SubscribeToElementOptions options = SubscribeToElementOptions.Default)
		{
			return source.SubscribeToElement(element, Observer.Create(onNext, onError, onCompleted), options);
		}

		/// <summary>
		/// Subscribes to the source while the FrameworkElement is loaded
		/// </summary>
		public static IDisposable SubscribeToElement<T>(this IObservable<T> source, FrameworkElement element, IObserver<T> observer, SubscribeToElementOptions options = SubscribeToElementOptions.Default)
		{
			var loaded = element.ObserveLoaded().Select(_ => Unit.Default);

			// This emits a start signal synchronously, so delivery begins without waiting for
			// Loaded.
			if((options & SubscribeToElementOptions.Immediately) == SubscribeToElementOptions.Immediately)
				loaded = loaded.StartWith(Scheduler.Immediate, Unit.Default);

			if((options & SubscribeToElementOptions.RestartOnLoad) == SubscribeToElementOptions.RestartOnLoad)
				return loaded.SelectMany(_ => source.TakeUntil(element.ObserveUnloaded())).Subscribe(observer);

			source = source.Publish().RefCount();
			var sequence = loaded.SelectMany(__ => source.TakeUntil(element.ObserveUnloaded()));
			// This subscription stays open across unloads and keeps the shared RefCount connection
			// alive; when the source completes or fails, everything ends.
			var terminationsOccur = source.Materialize().Where(n => n.Kind == NotificationKind.OnCompleted || n.Kind == NotificationKind.OnError);

			return sequence.TakeUntil(terminationsOccur).Subscribe(observer);
		}

		
	}
}
