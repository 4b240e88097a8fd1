/*
 * Asks the server whether a newer desktop build exists by sending the current version in a GET to
 * windows-desktop/upgrade, then reads the reply as a BradatroUpdateResponse.
 */
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Extensions;
using Bradatro.Entities;

namespace Bradatro.Client.Services
{
    public class UpgradeService : IUpgradeService
    {
        public IRepository Repository { get; set; }

        public UpgradeService(IRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Unlike LogAction, this chain is built when the method is called rather than on
        /// subscription, and Constants.DefaultCacheTimeToLive is passed to PBCache between the
        /// query and the parsing.
        /// </summary>
        public IAsyncValue<BradatroUpdateResponse> CheckForUpdatedVersion(string version)
        {
            return Repository.
                Get().
                Endpoint("windows-desktop").
                Endpoint("upgrade").
                Param("currentVersion", version).
                Json().
                Authenticated().
                ToQuery().
                PBCache(Constants.DefaultCacheTimeToLive).
                ToResponseEntity<BradatroUpdateResponse>().
                AsAsyncValue();
        }
    }
}
