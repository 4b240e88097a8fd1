/*
 * Supplies a fixed login endpoint as the base address for the inherited repository logic.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class AccountRepository : Repository
    {
        public AccountRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // A new Uri instance is built each time this property is read.
            get { return new Uri("http://api.mediahost.example/login"); }
        }
    }
}
