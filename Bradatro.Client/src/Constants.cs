using System;

namespace Bradatro.Client
{
    public static class Constants
    {
        /// <summary>
        /// How long a cached reply of the service is served before it is fetched again.
        /// </summary>
        public static readonly TimeSpan DefaultCacheTimeToLive = TimeSpan.FromMinutes(5);
    }
}
