using System;

namespace velneNex.Umbrella.Composite.Regions
{
	/// <summary>
	/// Keeps the region adapter to use for each type of region host control.
	/// </summary>
	public interface IRegionAdapterRegistry
	{
		void Register(Type controlType, object adapter);
	}
}
