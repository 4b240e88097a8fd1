/*
 * Builds the album base address from the current identity's sub-domain, and reads it again on
 * every access.
 */
using System;
using CommonServiceLocator;
using Bradatro.Client.Contracts;
using Bradatro.Entities;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client.Repositories
{
    public class AlbumRepository : Repository
    {
        private IAuthenticationService authenticationService;
        public AlbumRepository(IServiceLocator serviceLocator, IAuthenticationService authenticationService)
            : base(serviceLocator)
        {
            this.authenticationService = authenticationService;
        }
        
        public override Uri BaseUri
        {
            get { return new Uri(authenticationService.CurrentIdentity.SubDomainUrl + "album"); }
        }
    }
}
