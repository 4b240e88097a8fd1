/*
 * Builds the media base address from the signed-in identity's sub-domain, unlike the fixed
 * endpoint of MediaRepository.
 */
using System;
using CommonServiceLocator;
using Bradatro.Client.Contracts;

namespace Bradatro.Client.Repositories
{
    public class SubDomainMediaRepository : Repository
    {
        /// <summary>
        /// Kept so that BaseUri can read the current identity each time it is used.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        public SubDomainMediaRepository(IServiceLocator serviceLocator, IAuthenticationService authenticationService)
            : base(serviceLocator)
        {
            _authenticationService = authenticationService;
        }

        public override Uri BaseUri
        {
            // If CurrentIdentity is null this throws NullReferenceException. "media" is appended
            // as plain text, so SubDomainUrl should end in a slash.
            get { return new Uri(_authenticationService.CurrentIdentity.SubDomainUrl + "media"); }
        }
    }
}
