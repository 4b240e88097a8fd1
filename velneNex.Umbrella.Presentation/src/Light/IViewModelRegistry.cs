/*
 * Declares a registry of view model and view names with a page of type T and a uri. It resolves
 * view models by view type name with an optional service locator, accepts extension builders and
 * produces a navigation report string.
 */
using System;
using CommonServiceLocator;

namespace velneNex.Umbrella.Presentation.Light
{
    public interface IViewModelRegistry<T>
    {
        void Register(string viewModel, string view, T page, string uri);

        object GetViewModel(string viewTypeFullName, IView view, IServiceLocator serviceLocator = null);

        void RegisterExtension(Func<ViewModelBase, IViewModelExtension> extensionBuilder);

        string GenerateNavigationReport();
    }
}
