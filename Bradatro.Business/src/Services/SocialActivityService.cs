/*
 * Fetches the community activity feed while keeping two strings in settings: a since id sent with
 * each request, and the start key returned by the latest response. GetCommunityFeed reads the
 * since id, fetches the feed and saves the response's start key. StoreSinceId later copies that
 * start key into the since id, so the next request sends it. Until StoreSinceId runs, repeated
 * fetches send the same since id.
 */
namespace Bradatro.Business.Services
{
    using Client.Contracts;
    using Contracts;
    using Business.Contracts;
    using Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;
    using System.Reactive;

    public class SocialActivityService : ISocialActivityService
    {
        private readonly ICommunityService _communityService;
        private readonly ISettingsService _settingsService;

        ///<summary>
        /// Initializes a new instance of the <see cref="SocialActivityService"/> class.
        ///</summary>
        public SocialActivityService(ICommunityService communityService, ISettingsService settingsService)
        {
            _communityService = communityService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Gets social feed items
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="view">The view.</param>
        public IAsyncValue<ActivityRollup> GetCommunityFeed(string user, int limit, string view = "following")
        {
            // The feed is returned only after its start key has been saved, so a failed settings
            // write fails the whole call.
            return GetSinceId()
                .SelectValue(sinceId => _communityService.GetCommunityFeed(user, limit, sinceId, "following"))
                .SelectValue(activity => SetStartKey(activity.StartKey).Select(_ => activity));
        }

        private IAsyncValue<string> GetSinceId()
        {
            return _settingsService.GetValue("ActivityRollup.SinceId", () => string.Empty).AsAsyncValue();
        }

        private IAsyncValue<string> GetStartKey()
        {
            return _settingsService.GetValue("ActivityRollup.StartKey", () => string.Empty).AsAsyncValue();
        }

        private IAsyncValue<Unit> SetStartKey(string startKey)
        {
            return _settingsService.SetValue("ActivityRollup.StartKey", startKey);
        }

        private IAsyncValue<Unit> SetSinceId(string sinceId)
        {
            return _settingsService.SetValue("ActivityRollup.SinceId", sinceId);
        }

        /// <summary>
        /// Copies the last saved start key into the since id. If it is called before any feed has
        /// been fetched, it copies the fallback value from GetStartKey instead.
        /// </summary>
        public IAsyncValue<Unit> StoreSinceId()
        {
            return GetStartKey()
                .SelectValue(startKey => SetSinceId(startKey))
                .AsAsyncValue();
        }
    }
}
