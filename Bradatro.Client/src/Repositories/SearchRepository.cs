/*
 * Supplies a fixed search endpoint as the base address for the inherited repository logic.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class SearchRepository : Repository
    {
        public SearchRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // The value is constant, so the address does not depend on who is signed in.
            get { return new Uri("http://api.mediahost.example/search"); }
        }
    }
}
