namespace velneNex.Umbrella.Composite
{
	using System.Collections.Generic;

	/// <summary>
	/// The modules initialized so far, in the order they were initialized.
	/// </summary>
	public static class ModuleRegistry
	{
		private static readonly List<ModuleBase> modules = new List<ModuleBase>();

		public static IEnumerable<ModuleBase> Modules
		{
			get
			{
				lock (modules)
				{
					return modules.ToArray();
				}
			}
		}

		internal static void Register(ModuleBase module)
		{
			lock (modules)
			{
				if (!modules.Contains(module))
				{
					modules.Add(module);
				}
			}
		}
	}
}
