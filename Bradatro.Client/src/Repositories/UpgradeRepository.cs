/*
 * Gives the inherited repository logic a fixed endpoint whose last path segment is "mobile".
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class UpgradeRepository : Repository
    {
        public UpgradeRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // A new Uri is built each time this property is read.
            get { return new Uri("http://api.mediahost.example/mobile"); }
        }
    }
}
