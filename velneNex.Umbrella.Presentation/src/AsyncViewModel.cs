/*
 * Holds two composite commands, Success and Error, created empty, with which other commands can be
 * registered to run together.
 */
using System.Linq.Expressions;

using Microsoft.Practices.Composite.Presentation.Commands;

namespace velneNex.Umbrella.Presentation
{
	public class AsyncViewModel
	{
		public AsyncViewModel()
		{
			Success = new CompositeCommand();
			Error = new CompositeCommand();
		}

		public CompositeCommand Success { get; private set; }
		public CompositeCommand Error { get; private set; }
	}
}
