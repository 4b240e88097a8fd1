/*
 * Supplies a fixed tracking endpoint as the base address for the inherited repository logic.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class TrackingRepository : Repository
    {
        public TrackingRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // A new Uri is built each time this property is read.
            get { return new Uri("http://api.mediahost.example/track"); }
        }
    }
}
