/*
 * Shorthand that registers a service type as secured, a flag ServiceRegistry honours only with an
 * https base address.
 */
namespace velneNex.Umbrella.Client.Services
{
    public static class ServiceRegistryExtensions
    {
        #region Methods
        public static void Register<T>(this IServiceRegistry registry)
        {
            registry.Register<T>(true);
        }
        #endregion
    }
}
