/*
 * Gives the inherited repository logic a fixed find-stuff endpoint as its base address.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class FindStuffRepository : Repository
    {
        public FindStuffRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // A new Uri is created each time this property is read.
            get { return new Uri("http://api.mediahost.example/findstuff"); }
        }
    }
}
