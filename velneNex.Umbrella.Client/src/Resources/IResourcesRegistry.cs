using System;

namespace velneNex.Umbrella.Client.Resources
{
    /// <summary>
    /// Interface pour gérer les resources de l'application.  
    /// </summary>
    public interface IResourcesRegistry
    {
        /// <summary>
        /// Register each resource type before Find is used for its module.
        /// </summary>
        void Register(Type resourcesType);
        String Find(String module, String code);
    }
}
