/*
 * Supplies a fixed user endpoint as the base address for the inherited repository logic.
 * CommunityRepository returns the same address.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class RegisterRepository : Repository
    {
        public RegisterRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            get { return new Uri("http://api.mediahost.example/user"); }
        }
    }
}
