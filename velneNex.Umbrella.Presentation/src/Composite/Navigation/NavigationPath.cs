namespace velneNex.Umbrella.Composite.Navigation
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// An ordered list of steps; Add returns a new path and leaves this one unchanged.
	/// </summary>
	public class NavigationPath
	{
		private readonly NavigationStep[] steps;

		private NavigationPath(NavigationStep[] steps)
		{
			this.steps = steps;
		}

		public IEnumerable<NavigationStep> Steps
		{
			get { return steps; }
		}

		public static NavigationPath Create(params NavigationStep[] steps)
		{
			return new NavigationPath(steps.ToArray());
		}

		public NavigationPath Add(NavigationStep step)
		{
			return new NavigationPath(steps.Concat(new[] { step }).ToArray());
		}

		public override string ToString()
		{
			return string.Join("/", steps.Select(s => s.ToString()));
		}
	}
}
