using System;
using System.Collections.Generic;
using System.Reflection;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Contracts.Analytics
{
    public static class AnalyticsExtensions
    {
        /// <summary>
        /// Starts an entry for the action; nothing is logged until Send is called on it.
        /// </summary>
        public static AnalyticsEntry Log(this IAnalyticsService service, string actionName)
        {
            return new AnalyticsEntry(service, actionName);
        }
    }

    public class AnalyticsEntry : IAnalyticsEntry
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAnalyticsService _service;

        public AnalyticsEntry(IAnalyticsService service, string name)
        {
            _service = service;
            Name = name;
            Parameters = new Dictionary<string, int>();
        }

        public string Name { get; private set; }

        public IDictionary<string, int> Parameters { get; private set; }

        public AnalyticsEntry Param(string name, int value)
        {
            Parameters[name] = value;
            return this;
        }

        /// <summary>
        /// Fire and forget: a failure is only logged, so analytics never breaks the caller.
        /// </summary>
        public void Send()
        {
            _service.LogAction(this).Subscribe(_ => { }, e => _log.Error("Analytics action '" + Name + "' could not be logged", e));
        }
    }
}
