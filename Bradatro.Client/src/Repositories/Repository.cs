/*
 * Base for client repositories: subclasses supply BaseUri, and the service locator passed at
 * construction is exposed unchanged through ServiceLocator.
 */
using System;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client.Repositories
{
    public abstract class Repository : IRepository, IServiceLocatorProvider
    {
        public abstract Uri BaseUri { get; }

        public Repository(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
        }

        public IServiceLocator ServiceLocator { get; private set; }
    }
}
