/*
 * Keeps one target object's localized properties current: on each refresh signal it writes every
 * descriptor parsed from its key into the target. FrameworkElements wait for their first layout
 * pass before listening, while other objects listen at once on the dispatcher. Disposing it ends
 * the subscription, which is how Localization stops an old key when the key changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Localization;

namespace velneNex.Umbrella.Views.Localization
{
	public class LocalizationBehavior : IDisposable
	{
		private IDisposable subscription;
		private string key;
		private IEnumerable<LocalizationValueDesciptor> descriptors;

		/// <summary>
		/// Gets the target.
		/// </summary>
		/// <value>The target.</value>
		public DependencyObject Target { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizationBehavior"/> class.
		/// </summary>
		/// <param name="target">The target.</param>
		public LocalizationBehavior(DependencyObject target, string key)
		{
			// In design mode no subscription is made and Target stays null.
			if (!Designer.IsInDesignMode)
			{
				Target = target;
				this.key = key;
				
				var element = Target as FrameworkElement;

			    // Take(1) unhooks the LayoutUpdated handler after the first event; because Refresh
			    // replays its latest signal, strings are applied right after that first layout.
			    var observable = element == null ? Localization.Refresh.ObserveOnDispatcher() :  Observable.FromEventPattern(h => element.LayoutUpdated += h, h => element.LayoutUpdated -= h).Take( 1, Scheduler.Immediate).SelectMany(_ =>   Localization.Refresh);


				subscription = observable
						.Subscribe(_ => { Descriptors.ForEach(Localization.SetValue); },
							err =>
							{
								 System.Diagnostics.Debugger.Break(); 
							});
			}
		}

		internal IEnumerable<LocalizationValueDesciptor> Descriptors
		{
			// The descriptor sequence is built from Target and key on first use and reused by
			// later refreshes.
			get { return Lazy.Get(ref descriptors, () => Localization.GetDescriptors(Target, key)); }
		}

		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (!Designer.IsInDesignMode)
			{
				subscription.Maybe(s =>s.Dispose());
				subscription = null;
			}
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~LocalizationBehavior()
		{
			Dispose(true);
		}
		#endregion
	}
}
