/*
 * Contract for reading a user's community activity feed, by default the following view.
 */
using Bradatro.Entities;
using velneNex.Umbrella;

namespace Bradatro.Client.Contracts
{
    public interface ICommunityService
    {
        IAsyncValue<ActivityRollup> GetCommunityFeed(string user, int limit, string sinceId, string view = "following");
    }
}
