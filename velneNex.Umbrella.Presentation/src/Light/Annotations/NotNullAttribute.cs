using System;

namespace velneNex.Umbrella.Presentation.Light.Annotations
{
	/// <summary>
	/// Marks a parameter, field or return value that must not be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
