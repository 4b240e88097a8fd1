using CommonServiceLocator;
using global::Unity;
using global::Unity.Extension;

namespace velneNex.Umbrella.Unity
{
    /// <summary>
    /// Makes IServiceLocator resolve to a locator over this container, for constructor parameters
    /// and [Dependency] properties. A child container needs its own, or it gets its parent's.
    /// </summary>
    public class UnityExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterInstance<IServiceLocator>(new NullableUnityServiceLocator(Container));
        }
    }
}
