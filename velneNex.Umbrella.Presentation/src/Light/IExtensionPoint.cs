using System;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Groups extension members for a value of the extended type.
	/// </summary>
	public interface IExtensionPoint
	{
		Type ExtendedType { get; }

		object ExtendedValue { get; }
	}

	public interface IExtensionPoint<out T> : IExtensionPoint
	{
		new T ExtendedValue { get; }
	}
}
