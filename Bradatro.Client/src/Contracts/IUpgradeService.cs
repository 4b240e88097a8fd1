/*
 * Contract for asking the server about updates to the given version.
 */
using Bradatro.Entities;
using velneNex.Umbrella;

namespace Bradatro.Client.Contracts
{
    public interface IUpgradeService
    {
        IAsyncValue<BradatroUpdateResponse> CheckForUpdatedVersion(string version);
    }
}
