/*
 * Reads the executing assembly's version on the thread-pool scheduler. It exposes that version
 * raw, as a dotted string with two-digit minor and build parts, or as those parts joined into one
 * integer. Each call builds a new deferred read, and no version is kept between calls.
 */
using System;
using System.Globalization;
using System.Reflection;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace Bradatro.Business.Services.Version
{
    using Bradatro.Business.Contracts;

    public class VersionService : IVersionService
    {
        /// <summary>
        /// Supplies the thread-pool scheduler on which every version read runs.
        /// </summary>
        private readonly ISchedulers _schedulers;

        /// <summary>
        /// Logger resolved once for the class from the declaring type via reflection.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public VersionService(ISchedulers schedulers)
        {
            _schedulers = schedulers;
        }

        public IAsyncValue<string> GetCurrentFormattedApplicationVersion()
        {
            // Major 1, minor 2, build 3 formats as "1.02.03"; a minor or build of 100 or more
            // keeps all its digits, so the width is not fixed.
            return AsyncValue
                .DeferredStart(() => Assembly.GetExecutingAssembly().GetVersionNumber(), _schedulers.ThreadPool)
                .Select((version) => "{0}.{1:00}.{2:00}".InvariantCultureFormat(version.Major, version.Minor, version.Build));
        }

        public IAsyncValue<int> GetCurrentApplicationVersionNumber()
        {
            // Joins the same padded digits without dots and parses them invariantly, so 1.02.03
            // becomes 10203; a joined value above Int32.MaxValue makes int.Parse throw.
            return AsyncValue
                .DeferredStart(() => Assembly.GetExecutingAssembly().GetVersionNumber(), _schedulers.ThreadPool)
                .Select(version => int.Parse("{0}{1:00}{2:00}".InvariantCultureFormat(version.Major, version.Minor, version.Build), CultureInfo.InvariantCulture));
        }

        public IAsyncValue<System.Version> GetCurrentBuildVersion()
        {
            return AsyncValue.DeferredStart(() => Assembly.GetExecutingAssembly().GetVersionNumber(), _schedulers.ThreadPool);
        }
    }
}
