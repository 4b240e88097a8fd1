/*
 * Contract for reading a user's details and their recent uploads, starting at page 1 with 20 per
 * page by default.
 */
#region Using Directives

using velneNex.Umbrella;
using Bradatro.Entities;

#endregion

namespace Bradatro.Client.Contracts
{
    public interface IUserService
    {
        IAsyncValue<BradatroUser> GetUserDetails(string user);
        IAsyncValue<UserMedia> GetRecentUploads(string user, int page=1, int itemsPerPage=20);
    }
}
