/*
 * Builds an authenticated JSON GET request for a user's activity feed through the injected
 * repository and returns the response, read as an activity rollup, as an asynchronous value.
 */
namespace Bradatro.Client.Services
{
    #region Using Directives

    using System.Globalization;
    using Bradatro.Client.Contracts;
    using Bradatro.Client.Extensions;
    using Bradatro.Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Web.Query;

    #endregion

    /// <summary>
    /// Activity feed of the people a user follows.
    /// </summary>
    public class CommunityService : ICommunityService
    {
        /// <summary>
        /// Each call reads this property when the call is made, so a repository assigned after
        /// construction is used by later feed requests.
        /// </summary>
        public IRepository Repository { get; set; }


        public CommunityService(IRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Not cached: the feed is polled for new activity.
        /// </summary>
        public IAsyncValue<ActivityRollup> GetCommunityFeed(string user, int limit, string sinceId, string view = "following")
        {
            // The path is the user then "activity". The limit is formatted with the invariant
            // culture, so the digits do not vary with the current culture. The since_id parameter
            // has a predicate that is true only for a non-empty value.
            return Repository
                .Get()
                .Endpoint(user)
                .Endpoint("activity")
                .Param("limit", limit.ToString(CultureInfo.InvariantCulture))
                .Param("since_id", sinceId, () => !string.IsNullOrEmpty(sinceId))
                .Param("view", view)
                .Json()
                .Authenticated()
                .ToQuery()
                .ToResponseEntity<ActivityRollup>()
                .AsAsyncValue();
        }
    }
}
