using System.Collections.Generic;

namespace ApplicationFramework.Contracts.Analytics
{
    /// <summary>
    /// One usage action: its name and the counts sent with it.
    /// </summary>
    public interface IAnalyticsEntry
    {
        string Name { get; }

        IDictionary<string, int> Parameters { get; }
    }
}
