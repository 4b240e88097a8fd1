using System.Collections.Generic;

namespace velneNex.Umbrella.Logging
{
    /// <summary>
    /// LogManager sends the events to the loggers of the repository registered in the service
    /// locator.
    /// </summary>
    public interface ILoggerRepository
    {
        void Register(ILogger logger);

        IEnumerable<ILogger> Loggers { get; }
    }
}
