/*
 * Exposes RootId, a random Guid fixed once per application domain.
 */
using System;

namespace velneNex.Umbrella.Presentation
{
	public class ApplicationViewModel
	{
		public ApplicationViewModel()
		{
		}
		
		
		public static readonly Guid RootId = Guid.NewGuid();

	}
}
