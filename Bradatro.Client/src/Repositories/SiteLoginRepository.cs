/*
 * Repository whose base address is a fixed site-login endpoint; each read of BaseUri creates a new
 * Uri for it.
 */
using System;
using velneNex.Umbrella.Web.Query;
using CommonServiceLocator;

namespace Bradatro.Client.Repositories
{
    public class SiteLoginRepository : Repository
    {
        public SiteLoginRepository(IServiceLocator serviceLocator) : base(serviceLocator) { }

        public override Uri BaseUri
        {
            get { return new Uri("http://api.media.example/sitelogin"); }
        }
    }
}
