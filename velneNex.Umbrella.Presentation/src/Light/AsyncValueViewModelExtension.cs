/*
 * Attaches one AsyncValueViewModelProvider to a view model through its extension provider, and
 * builds async-value view models on top of existing ones. BuildProvider gives a new provider the
 * view model's ISchedulers, ties the provider's disposal to the view model's Subscriptions, and
 * announces it on the static CreatedProviders stream.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class AsyncValueViewModelExtension
	{
		public static AsyncValueViewModelProvider AsyncValueViewModelProvider(this ViewModelBase viewModel)
		{
			return ((IViewModelExtensionProvider)viewModel).FindOrCreateExtension(() =>
				BuildProvider(viewModel));
		}

		private static AsyncValueViewModelProvider BuildProvider(ViewModelBase viewModel)
		{
			var provider = new AsyncValueViewModelProvider(viewModel);
            provider.DefaultSchedulers = viewModel.ServiceLocator.GetInstance<ISchedulers>();
			provider.DisposeWith(viewModel.Subscriptions);
			_createdProviders.OnNext(provider);
			return provider;
		}

		/// <summary>
		/// This subject is shared by every view model in the process. Because a Subject replays
		/// nothing, subscribers only see providers built after they subscribe.
		/// </summary>
		private static Subject<AsyncValueViewModelProvider> _createdProviders = new Subject<AsyncValueViewModelProvider>();

		public static IObservable<AsyncValueViewModelProvider> CreatedProviders
		{
			get { return _createdProviders; }
		}

		public static IAsyncValueViewModel<TResult> AddSource<TSource1, TSource2, TResult>(
			this IAsyncValueViewModel<TSource1> innerAvvm,
			string name,
			Func<IAsyncValue<TSource2>> source,
			Func<TSource1, TSource2, TResult> toResult,
			Func<TResult, bool> emptyPredicate = null)
		{
			return new AsyncValueViewModelSourceDecorator<TSource1, TSource2, TResult>(name, innerAvvm, source, toResult, emptyPredicate);
		}
	}
}
