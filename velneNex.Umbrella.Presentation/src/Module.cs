/*
 * Sets up the presentation module's container. It registers the action registry and the resource
 * registry as one instance per container, and a dependency factory that is created anew on each
 * resolve. It then registers a dialog action for OpenFileViewModel and adds the Messages
 * resources. The resolves come after the registrations, so they get the single shared instances.
 */
using System.Windows;

using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Presentation.Resources;


namespace velneNex.Umbrella.Presentation
{
    public class Module : Injectable, IModule
    {
        public void Initialize()
        {
            Container.RegisterType<IModelActionRegistry, ModelActionRegistry>(new ContainerControlledLifetimeManager());

            Container.RegisterType<IDependencyFactory, DependencyFactory>();

            Container.RegisterType<IResourceRegistry, ResourceRegistry>(new ContainerControlledLifetimeManager());

            var registry = Container.Resolve<IModelActionRegistry>();

            // Any caller that runs the actions registered for an OpenFileViewModel gets a modal
            // file dialog, driven by a fresh presenter on each run.
            registry.Register<OpenFileViewModel>(
                m =>
                    {
                        var presenter = new OpenFilePresenter { Model = m };
                        presenter.Show();
                    }
                );

            IResourceRegistry resourceRegistry = Container.Resolve<IResourceRegistry>();

            resourceRegistry.Register(typeof(Messages));
        }
    }
}
