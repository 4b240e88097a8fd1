using CommonServiceLocator;
using global::Unity;

namespace velneNex.Umbrella.Unity
{
    public static class UnityContainerProvider
    {
        /// <summary>
        /// Adds the UnityExtension to the container and returns its locator, so what is resolved
        /// through it sees this container's registrations.
        /// </summary>
        public static IServiceLocator Initialize(IUnityContainer container)
        {
            container.AddNewExtension<UnityExtension>();
            return container.Resolve<IServiceLocator>();
        }
    }
}
