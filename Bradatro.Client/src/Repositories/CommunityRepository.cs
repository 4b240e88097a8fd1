/*
 * Points the inherited repository logic at a fixed user endpoint, which is the same address
 * RegisterRepository returns.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    /// <summary>
    /// It has no access modifier, so the class is internal to its assembly.
    /// </summary>
    class CommunityRepository : Repository
    {
        public CommunityRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }
        
        public override Uri BaseUri
        {
            get { return new Uri("http://api.mediahost.example/user"); }
        }
    }
}
