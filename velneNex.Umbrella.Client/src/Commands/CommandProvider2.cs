/*
 * Caches commands by name so that each name is built only once per provider. A later Get or
 * GetAsync with the same name returns the cached instance, and its new action or factory is never
 * run. Async commands are also pushed to NewRegisteredCommands on every GetAsync call, including
 * cache hits. Dispose completes that stream and then disposes every cached command that implements
 * IDisposable.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Diagnostics;
	using System.Reflection;
	using velneNex.Umbrella.Extensions;

	public class CommandProvider2 : IDisposable
	{
		/// <summary>
		/// This field is static, so it is shared by all providers. Its value is copied into each
		/// builder's ErrorMethod when the builder is created. If it is null and the factory never
		/// calls Error, AsyncCommandBuilder2.Build throws.
		/// </summary>
		[Obsolete("You should always define OnError")]
		public static Action<Exception> DefaultErrorHandler;

		/// <summary>
		/// A plain Subject keeps no history, so subscribers only see commands pushed after they
		/// subscribe.
		/// </summary>
		private readonly Subject<IAsyncCommand2> _registeredCommands = new Subject<IAsyncCommand2>();
		private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

		public CommandProvider2(Concurrency.ISchedulers schedulers)
		{
			Schedulers = schedulers;
		}

		public Concurrency.ISchedulers Schedulers { get; private set; }

		public IObservable<IAsyncCommand2> NewRegisteredCommands { get { return _registeredCommands; } }

		/// <summary>
		/// The commands array is captured only if the name is not cached yet; a later call with
		/// other commands returns the first instance.
		/// </summary>
		public ICommand Get(string commandName, params ICommand[] commands)
		{
			return RegisterCommand(commandName, () => new ReactiveCommand<object>(Schedulers, Observable.Empty<bool>(), Actions<object>.Null, Actions<Exception>.Null, commands));
		}

		[Obsolete("You should always define OnError")]
		public ICommand Get(string commandName, Action action)
		{
			return RegisterCommand(commandName, () => new ReactiveCommand<object>(Schedulers, Observable.Empty<bool>(), _ => action(), DefaultErrorHandler));
		}

		public ICommand Get(string commandName, Action action, Action<Exception> onError)
		{
			return RegisterCommand(commandName, () => new ReactiveCommand<object>(Schedulers, Observable.Empty<bool>(), _ => action(), onError));
		}

		public ICommand Get(string commandName, Func<ICommandBuilder2<object>, ICommandBuilder2<object>> factory)
		{
			// The builder is created on every call, but the factory runs only when the name is
			// new, so any side effects in the factory happen once per name.
			var builder = new CommandBuilder2<object>(Schedulers){ErrorMethod = DefaultErrorHandler};
			return RegisterCommand(commandName, () => factory(builder).Build());
		}

		[Obsolete("You should always define OnError")]
		public ICommand Get<TParam>(string commandName, Action<TParam> action)
		{
			return RegisterCommand(commandName, () => new ReactiveCommand<TParam>(Schedulers, System.Reactive.Linq.Observable.Empty<bool>(), action, DefaultErrorHandler));
		}

		public ICommand Get<TParam>(string commandName, Action<TParam> action, Action<Exception> onError)
		{
			return RegisterCommand(commandName, () => new ReactiveCommand<TParam>(Schedulers, System.Reactive.Linq.Observable.Empty<bool>(), action, onError));
		}

		public ICommand Get<TParam>(string commandName, Func<ICommandBuilder2<TParam>, ICommandBuilder2<TParam>> factory)
		{
			var builder = new CommandBuilder2<TParam>(Schedulers){ErrorMethod = DefaultErrorHandler};
			return RegisterCommand(commandName, () => factory(builder).Build());
		}

		public IAsyncCommand2 GetAsync<TParam, TResult>(string commandName, Func<IAsyncCommandBuilder2<TParam, TResult>, IAsyncCommandBuilder2<TParam, TResult>> factory)
		{
			var builder = new AsyncCommandBuilder2<TParam, TResult>(Schedulers){ErrorMethod = DefaultErrorHandler};
			return RegisterAsyncCommand(commandName, () => factory(builder).Build());
		}
		
		public IAsyncCommand2 GetAsync<TResult>(string commandName, Func<IAsyncCommandBuilder2<object, TResult>, IAsyncCommandBuilder2<object, TResult>> factory)
		{
			var builder = new AsyncCommandBuilder2<object, TResult>(Schedulers){ErrorMethod = DefaultErrorHandler};
			return RegisterAsyncCommand(commandName, () => factory(builder).Build());
		}

		/// <summary>
		/// A command with no typed parameter whose source gives no result.
		/// </summary>
		public IAsyncCommand2 GetAsync(string commandName, Func<IAsyncCommandBuilder2<object, System.Reactive.Unit>, IAsyncCommandBuilder2<object, System.Reactive.Unit>> factory)
		{
			// Fixes the parameter type to object and the result type to Unit, then reuses the
			// generic overload and its caching.
			return GetAsync<object, System.Reactive.Unit>(commandName, factory);
		}

		private IAsyncCommand2 RegisterAsyncCommand(string commandName, Func<IAsyncCommand2> builder)
		{
			var command = RegisterCommand(commandName, builder);
			// OnNext fires whether the command was just built or came from the cache, so a
			// subscriber can receive the same instance more than once.
			_registeredCommands.OnNext(command);
			return command;
		}

		private T RegisterCommand<T>(string propertyName, Func<T> builder) where T : ICommand
		{
			ICommand command;

			if (!_commands.TryGetValue(propertyName, out command))
			{
				command = _commands[propertyName] = builder();
			}

			// The cast throws InvalidCastException if the cached instance does not implement T,
			// for example when a name was first registered by Get and is later requested through
			// GetAsync with an incompatible type.
			return (T)command;
		}

		/// <summary>
		/// Calls to this method are compiled only when DEBUG is defined, and the stack inspection
		/// runs only while a debugger is attached.
		/// </summary>
		[Conditional("DEBUG")]
		private void IsValidProperty(string propertyName)
		{
			if (Debugger.IsAttached)
			{
				var isInvalidName = new StackTrace().GetFrames()
					.Select(frame => new {frame, method = frame.GetMethod() as MethodInfo})
					.Where(c => c.method != null && "get_" + propertyName != c.method.Name)
					.Select(c => c.frame).None();

				if (isInvalidName) throw new InvalidOperationException(propertyName + " is not a valid command name for this context");
			}
		}

		public void Dispose()
		{
			// The stream is completed before the commands are disposed, so subscribers learn that
			// the provider has ended before any command is torn down.
			_registeredCommands.OnCompleted();

			_commands
				.Select(x => x.Value)
				.OfType<IDisposable>()
				.ForEach(command => command.Dispose());
		}
	}

	public static class CommandProviderExtensions
	{
		public static readonly Dependencies.IDependency<bool> CanExecute = new Dependencies.ValueDependency<bool>(() => true);

		public static ICommand Get(this ICommandProvider provider, System.Linq.Expressions.Expression<Func<ICommand>> selector, Action action)
		{
			// The action is wrapped in a builder callback so that the action-only form still goes
			// through ICommandProvider.Get and its name cache.
			return provider.Get(selector, x => x.Execute(action));
		}

		public static ICommand GetCompositeCommand(this ICommandProvider provider, System.Linq.Expressions.Expression<Func<ICommand>> selector, params ICommand[] commands)
		{
			// The commands are registered inside the onCreated callback, which CommandProvider
			// invokes only when the composite is first created for that name.
			return provider.GetCompositeCommand(selector, composite => commands.ForEach(composite.RegisterCommand));
		}
	}
}
