namespace velneNex.Umbrella.Presentation
{
	using Binding;
	using Dependencies;

	/// <summary>
	/// A bindable object that is also a dependency: its change notifications re-evaluate whatever
	/// depends on it.
	/// </summary>
	public abstract class Changeable : Bindable, IDependency
	{
	}
}
