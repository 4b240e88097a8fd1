/*
 * Uses the static type TView, not the runtime type of instance, as the registry key; instance
 * itself is never read.
 */
using System.Linq.Expressions;
using CommonServiceLocator;

namespace velneNex.Umbrella.Presentation.Light
{
    public static class ViewModelRegistryExtensions
    {
        public static object GetViewModel<TPage, TView>(this IViewModelRegistry<TPage> registry, TView instance, IView view, IServiceLocator serviceLocator = null)
        {
            return registry.GetViewModel(typeof(TView).FullName, view, serviceLocator);
        }
    }
}
