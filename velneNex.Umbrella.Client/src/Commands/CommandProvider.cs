namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using Microsoft.Practices.Composite.Presentation.Commands;
	using velneNex.Umbrella.Extensions;

	/// <summary>
	/// Caches commands by the member name of the selector expression, so each name is built at most
	/// once per provider.
	/// </summary>
	public class CommandProvider : Injectable, ICommandProvider, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CommandProvider"/> class.
		/// </summary>
		public CommandProvider(AsyncCommandCollection asyncCommands)
		{
			Commands = new Dictionary<string, ICommand>();
			AsyncCommands = asyncCommands;
		}

		public IDictionary<string, ICommand> Commands { get; private set; }
		public AsyncCommandCollection AsyncCommands { get; private set; }

		/// <summary>
		/// Gets the specified selector.
		/// </summary>
		/// <param name="selector">The selector.</param>
		/// <param name="builder">The builder.</param>
		public ICommand Get(System.Linq.Expressions.Expression<System.Func<ICommand>> selector, System.Action<ICommandBuilder> builder)
		{
			// On a later call with the same name the builder callback is not run again and the
			// cached command is returned.
			return Commands.FindOrCreate(selector.GetMemberName(), () =>
			{
				var newCommand = new CommandBuilder();
				builder(newCommand);
				return newCommand.Build();
			});
		}

		/// <summary>
		/// Gets the specified selector.
		/// </summary>
		/// <param name="selector">The selector.</param>
		/// <param name="onCreated">The callback invoked when the command is created.</param>
		public CompositeCommand GetCompositeCommand(System.Linq.Expressions.Expression<System.Func<ICommand>> selector, System.Action<CompositeCommand> onCreated)
		{
			// The as cast yields null when the name is already cached with a command that is not a
			// CompositeCommand.
			return Commands.FindOrCreate(selector.GetMemberName(), () => CreateCompositeCommand(onCreated)) as CompositeCommand;
		}

		/// <summary>
		/// Gets the specified selector.
		/// </summary>
		/// <param name="selector">The selector.</param>
		/// <param name="builder">The builder.</param>
		public IAsyncCommand<T> Get<T>(System.Linq.Expressions.Expression<System.Func<IAsyncCommand>> selector, System.Action<IAsyncCommandBuilder<T>> builder)
		{
			return Commands.FindOrCreate(selector.GetMemberName(), () =>
			{
				// Resolved through the service locator, presumably so the builder gets its
				// dependencies injected.
				var newCommand = ServiceLocator.GetInstance<AsyncCommandBuilder<T>>();
				builder(newCommand);
				var result = newCommand.Build();
				// Only newly created commands are added to the shared collection; cached hits are
				// not added again.
				AsyncCommands.Add(result);
				return result;
			}) as IAsyncCommand<T>;
		}

		protected virtual CompositeCommand CreateCompositeCommand(System.Action<CompositeCommand> onCreated)
		{
			// Uses the mandatory variant, which stays disabled while no command is registered.
			var cmd = new MandatoryCompositeCommand();
			onCreated(cmd);
			return cmd;
		}

		public void Dispose()
		{
			// Removes this provider's asynchronous commands from the shared collection; the cache
			// itself is left as is.
			Commands.Values.OfType<IAsyncCommand>().ForEach(c => AsyncCommands.Remove(c));
		}
	}
}
