using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Resources
{
    /// <summary>
    /// Maps a module name to the resource class whose FullName matches it and reads strings through
    /// a cached ResourceManager.
    /// </summary>
    public class ResourcesRegistry : IResourcesRegistry
    {
        #region Fields
        private List<Type> types = new List<Type>();
        private Dictionary<Type, ResourceManager> resourceManagers = new Dictionary<Type, ResourceManager>();
        #endregion

        #region IResourcesRegistry Members
        public void Register(Type resourcesType)
        {
            // Duplicates are kept, but lookup stops at the first type whose FullName matches.
            types.Add(resourcesType);
        }

        
        /// <summary>
        /// Finds the resource with the specified name in whatever type matches the module.
        /// </summary>
        public String Find(String module, String code)
        {
            // Returns null both when no registered type matches the module and when the manager
            // has no string for the code.
            ResourceManager resourceManager = FindResourceManager(module);
            if (resourceManager != null)
            {
                return resourceManager.GetString(code);
            }
            return null;
        } 
        #endregion

        #region Helpers
        /// <summary>
        /// Finds the particular resource manager that matches the module.  The module corresponds to the FullName of
        /// the particular resource class we're interested in.
        /// </summary>
        private ResourceManager FindResourceManager(String module)
        {
            // Linear scan in registration order, comparing FullName exactly and case-sensitively.
            foreach (var type in types)
            {
                if (type.FullName == module)
                {
                    return GetResourceManager(type);
                }
            }
            return null;
        }

        private ResourceManager GetResourceManager(Type type)
        {
            // One ResourceManager per type is created on first use and reused afterwards.
            return resourceManagers.FindOrCreate(type, () => new ResourceManager(type));
        }
        #endregion
    }
}
