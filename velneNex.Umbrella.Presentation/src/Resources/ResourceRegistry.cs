/*
 * Looks up localized strings and images by module name over a list of registered resource types.
 * Strings come from a ResourceManager that is created once per exactly matching type and then
 * cached. Images come from the assembly of the first registered type whose assembly name starts
 * with the module name. RegisterImage stores a deferred lookup, so the image loads only when
 * FindImage(Type) runs.
 */
namespace velneNex.Umbrella.Presentation.Resources
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Resources;
	using System.Windows.Media.Imaging;
	using Extensions;

	public class ResourceRegistry : IResourceRegistry
	{
		private List<Type> types = new List<Type>();
		private Dictionary<Type, ResourceManager> resourceManagers = new Dictionary<Type, ResourceManager>();
		private Dictionary<Type, Func<BitmapImage>> imageMappings = new Dictionary<Type, Func<BitmapImage>>();

		public void Register(Type resourcesType)
		{
			types.Add(resourcesType);
		}

		public void RegisterImage(Type type, string module, string moduleRelativePath)
		{
			imageMappings[type] = () => FindImage(module, moduleRelativePath);
		}

		public string Find(string module, string code)
		{
			var resourceManager = FindResourceManager(module);
			// Null when no registered type's full name equals module exactly.
			return resourceManager == null ? null : resourceManager.GetString(code);
		}

		public BitmapImage FindImage(string module, string moduleRelativePath)
		{
			var assembly = FindAssembly(module);
			return assembly == null ? null : ResourceFactory.GetResource(assembly, moduleRelativePath).GetImage();
		}

		public BitmapImage FindImage(Type type)
		{
			// Throws KeyNotFoundException for a type never registered; each call repeats the
			// lookup.
			return imageMappings[type]();
		}

		private ResourceManager FindResourceManager(string module)
		{
			foreach (var type in types)
			{
				if (type.FullName == module)
					return GetResourceManager(type);
			}

			return null;
		}

		private Assembly FindAssembly(string module)
		{
			return types
				.Select(x => x.Assembly)
					.FirstOrDefault(x => x.FullName.ToLower().StartsWith(module.ToLower()));
		}

		private ResourceManager GetResourceManager(Type type)
		{
			return resourceManagers.FindOrCreate(type, () => new ResourceManager(type));
		}
	}
}
