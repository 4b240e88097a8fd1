/*
 * Supplies a fixed media endpoint for the inherited repository calls. Unlike
 * SubDomainMediaRepository, it ignores the signed-in identity.
 */
using System;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class MediaRepository : Repository
    {
        public MediaRepository(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        public override Uri BaseUri
        {
            // A new Uri is created each time this property is read.
            get { return new Uri("http://api.mediahost.example/media"); }
        }
    }
}
