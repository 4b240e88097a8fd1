/*
 * Reads and updates the privacy setting of a folder's album, addressed by a root album plus an
 * IFolderDescriptor; the password on update is optional and defaults to null.
 */
using Bradatro.Business.Services;
using Bradatro.Entities;
using velneNex.Umbrella;
using System.Reactive;

namespace Bradatro.Business.Contracts
{
    public interface IFolderPrivacyService
    {
        IAsyncValue<PrivacySetting> GetPrivacySetting(string rootAlbum, IFolderDescriptor folder);
        IAsyncValue<Unit> UpdatePrivacySettings(string rootAlbum, IFolderDescriptor folder, PrivacySetting setting, string password = null);
    }
}
