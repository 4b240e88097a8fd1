/*
 * A CompositeCommand that reports it cannot execute when no commands are registered. It executes
 * its registered commands in order and stops at the first one that cannot execute.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System.Linq;
	using Microsoft.Practices.Composite.Presentation.Commands;
	using velneNex.Umbrella.Extensions;

	public class MandatoryCompositeCommand : CompositeCommand
	{
		public override bool CanExecute(object parameter)
		{
			return base.CanExecute(parameter) && RegisteredCommands.Any();
		}

		public override void Execute(object parameter)
		{
			// TakeWhile stops at the first eligible command whose CanExecute is false. With A, B
			// (false) and C, only A runs, and A has already run by the time B is found to be
			// unable to execute.
			RegisteredCommands.Where(ShouldExecute).TakeWhile(c => c.CanExecute(parameter)).ForEach(c => c.Execute(parameter));
		}
	}
}
