/*
 * Declares a lookup of strings by id, optionally within a view and a scope.
 */
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.Light.Resources
{
    public interface IResourcesService
    {
        string Get(string id);

        string Get(string id, IView view, string scope = null);
    }
}
