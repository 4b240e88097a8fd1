/*
 * Wraps a model in a view model that exposes one command, obtained on demand from the given
 * factory through Lazy.Get.
 */
using System;
using System.Windows.Input;
using CommonServiceLocator;

namespace velneNex.Umbrella.Presentation.Commands
{
	public class CommandViewModel<T> :
		ViewModel<T>
	{
		public CommandViewModel(Func<ICommand> commandFactory)
		{
			this.commandFactory = commandFactory;
		}

		private Func<ICommand> commandFactory;
		private ICommand command;
		public ICommand Command
		{
			get { return Lazy.Get(ref command, commandFactory); }
		}
	}
}
