/*
 * Declares a registry that maps string prefixes to ResourceManager instances and reads named
 * strings through them, optionally for a given culture.
 */
using System.Resources;

namespace velneNex.Umbrella.Presentation.Localization
{
    public interface ILocalizationResourceRegistry
    {
        void Register(string prefix, ResourceManager manager);
        string GetString(string prefix, string resourceName);
        string GetString(string prefix, string resourceName, CultureInfoDecorator cultureInfo);
    }
}
