using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Logging.Default
{
    /// <summary>
    /// Keeps the loggers in registration order; Register may run while other threads log.
    /// </summary>
    public class DefaultLoggerRepository : ILoggerRepository
    {
        private ILogger[] _loggers = new ILogger[0];
        private readonly object _lock = new object();

        public void Register(ILogger logger)
        {
            lock (_lock)
                _loggers = _loggers.Concat(new[] { logger }).ToArray();
            LogManager.RefreshLogLevel();
        }

        public IEnumerable<ILogger> Loggers
        {
            get { return _loggers; }
        }
    }
}
