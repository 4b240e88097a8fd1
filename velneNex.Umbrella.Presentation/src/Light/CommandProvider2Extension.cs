/*
 * Gives a view model a CommandProvider2 kept as a view model extension and disposed with the view
 * model's subscriptions. A shared static stream announces every provider that is returned.
 */
namespace velneNex.Umbrella.Presentation.Light
{
	using System;
	using System.Reactive.Disposables;
	using System.Reactive.Subjects;
	using Client.Commands;
	using velneNex.Umbrella.Extensions;

	public static class CommandProvider2Extension
	{
		/// <summary>
		/// Static, so subscribers see providers from all view models.
		/// </summary>
		private static readonly Subject<CommandProvider2> _createdProviders = new Subject<CommandProvider2>();

		public static IObservable<CommandProvider2> CreatedProviders
		{
			get { return _createdProviders; }
		}

		public static CommandProvider2 CommandProvider(this ViewModelBase viewModel)
		{
			// The cast requires the view model to implement IViewModelExtensionProvider; the
			// factory takes the schedulers from the view model's service locator.
			var provider = ((IViewModelExtensionProvider)viewModel).FindOrCreateExtension(() =>
				{
					var extension = new CommandProvider2ExtensionWrapper(new CommandProvider2(viewModel.ServiceLocator.GetInstance<Umbrella.Concurrency.ISchedulers>()));
					extension.DisposeWith(viewModel.Subscriptions);
					return extension;
				})
				.Provider;

			// Published on every call, whether or not the factory above ran, so one provider may
			// be announced many times.
			_createdProviders.OnNext(provider);

			return provider;
		}

		private class CommandProvider2ExtensionWrapper : IViewModelExtension
		{
			public CommandProvider2ExtensionWrapper(CommandProvider2 provider)
			{
				this.Provider = provider;
			}

			public CommandProvider2 Provider { get; set; }

			public void Dispose()
			{
				this.Provider.Dispose();
			}
		}
	}
}
