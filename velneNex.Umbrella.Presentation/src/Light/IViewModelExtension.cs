using System;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// A part attached to a view model, one per type, disposed together with it.
	/// </summary>
	public interface IViewModelExtension : IDisposable
	{
	}
}
