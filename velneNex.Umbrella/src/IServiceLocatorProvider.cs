/*
 * Exposes a service locator; Injectable implements it through a property Unity injects.
 */
using CommonServiceLocator;

namespace velneNex.Umbrella
{
    public interface IServiceLocatorProvider
    {
        IServiceLocator ServiceLocator { get; }
    }
}
