/*
 * Fetches a user's community activity feed up to a limit, with the view defaulting to "following",
 * and stores a since-id.
 */
using velneNex.Umbrella;
using Bradatro.Entities;
using System.Reactive;

namespace Bradatro.Business.Contracts
{
    public interface ISocialActivityService
    {
        IAsyncValue<ActivityRollup> GetCommunityFeed(string user, int limit, string view = "following");
        IAsyncValue<Unit> StoreSinceId();
    }
}
