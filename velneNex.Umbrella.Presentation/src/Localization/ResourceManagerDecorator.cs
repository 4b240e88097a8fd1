/*
 * Wraps a ResourceManager and caches one ResourceSet per requested culture. A lookup that misses
 * retries with the parent culture until the invariant culture returns null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Presentation.Localization
{
    internal class ResourceManagerDecorator
    {
        public ResourceManagerDecorator(string name, Assembly assembly)
            : this(new ResourceManager(name, assembly))
        {
        }

        public ResourceManagerDecorator(ResourceManager manager)
        {
            Manager = manager;
            ResourceSets = new Dictionary<CultureInfo, ResourceSet>();
        }

        public ResourceManager Manager
        {
            get;
            private set;
        }

        public IDictionary<CultureInfo, ResourceSet> ResourceSets
        {
            get;
            private set;
        }

        public string GetString(CultureInfo info, string name)
        {
            // The set is cached under the requested culture even when GetResourceSet, with
            // tryParents true, loads it from a parent culture.
            var resourceSet = ResourceSets.FindOrCreate(info, () => Manager.GetResourceSet(info, true, true));
            var result = resourceSet.GetString(name);

            if(result != null)
            {
                return result;
            }
            else if(info == CultureInfo.InvariantCulture)
            {
                return null;
            }
            else
            {
                // Example: a miss for fr-CA retries fr, then invariant, and returns null if that
                // also misses.
                return this.GetString(info.Parent, name);
            }
        }
    }
}
