namespace velneNex.Umbrella.Composite.Navigation
{
	using System;

	/// <summary>
	/// One step of a navigation path: a named place, or a model under its id.
	/// </summary>
	public class NavigationStep
	{
		protected NavigationStep(string name, Guid? id, object model)
		{
			Name = name;
			Id = id;
			Model = model;
		}

		public string Name { get; private set; }

		public Guid? Id { get; private set; }

		public object Model { get; private set; }

		public static NavigationStep Create(string name)
		{
			return new NavigationStep(name, null, null);
		}

		public static NavigationStep Create(Guid id, object model)
		{
			return new NavigationStep(null, id, model);
		}

		public override string ToString()
		{
			return Name ?? Id.ToString();
		}
	}
}
