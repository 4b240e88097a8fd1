/*
 * Hands out named loggers and routes their events to the loggers of the ILoggerRepository found
 * through the service locator. Each ILog call goes to Log, which first asks IsEnabled. IsEnabled
 * compares the event's level with a cached lowest level over all repository loggers, computed on
 * first use and again only after RefreshLogLevel. Events that pass go to each repository logger
 * whose own level is at or below theirs.
 */
using System;
using System.Globalization;
using System.Threading;
using CommonServiceLocator;

namespace velneNex.Umbrella.Logging
{
    /// <summary>
    /// Loggers can be created at any time; their events reach the loggers of the ILoggerRepository
    /// once one is registered in the service locator, and are dropped before that.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Sits below All (0), so it marks the lowest level as not yet computed.
        /// </summary>
        private const int UnknownLevel = -1;

        private static ILoggerRepository _repository;
        private static int _lowestLevel = UnknownLevel;

        public static ILog GetLogger(Type type)
        {
            // A null type throws here before any logger is made.
            return GetLogger(type.FullName);
        }

        public static ILog GetLogger(string name)
        {
            // Each call builds a new Logger that only stores the name.
            return new Logger(name);
        }

        /// <summary>
        /// The lowest level of the registered loggers is kept; call this after a logger's level
        /// changes.
        /// </summary>
        public static void RefreshLogLevel()
        {
            // Only marks the cache stale; the next IsEnabled recomputes it from the repository's
            // current loggers.
            _lowestLevel = UnknownLevel;
        }

        private static ILoggerRepository Repository
        {
            get
            {
                // Stays null until a provider is set, and a null from the locator is asked for
                // again on the next read.
                if (_repository == null && ServiceLocator.IsLocationProviderSet)
                    _repository = ServiceLocator.Current.GetInstance<ILoggerRepository>();
                return _repository;
            }
        }

        internal static bool IsEnabled(LogLevel level)
        {
            if (_lowestLevel == UnknownLevel)
            {
                var repository = Repository;
                // Returns false without caching, so a repository found later is still used.
                if (repository == null)
                    return false;
                // Starts one above Fatal, so an empty repository gives 6 and disables every level;
                // loggers at Warn and Debug give 1, enabling Debug and up.
                var lowest = (int)LogLevel.Fatal + 1;
                foreach (var logger in repository.Loggers)
                    lowest = Math.Min(lowest, (int)logger.LogLevel);
                _lowestLevel = lowest;
            }
            return (int)level >= _lowestLevel;
        }

        internal static void Log(ILog source, LogLevel level, object message, Exception exception)
        {
            if (!IsEnabled(level))
                return;

            var thread = Thread.CurrentThread;
            var loggingEvent = new LoggingEvent(source, level, message, thread.Name ?? thread.ManagedThreadId.ToString(CultureInfo.InvariantCulture), exception);
            // Repository is non-null here because IsEnabled only returns true once it has one.
            foreach (var logger in Repository.Loggers)
                if (level >= logger.LogLevel)
                    logger.Log(loggingEvent);
        }

        /// <summary>
        /// Holds only a name; each call forwards to LogManager.Log with itself as the source.
        /// </summary>
        private sealed class Logger : ILog
        {
            public Logger(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public bool IsDebugEnabled
            {
                get { return IsEnabled(LogLevel.Debug); }
            }

            public void Debug(object message)
            {
                Log(this, LogLevel.Debug, message, null);
            }

            public void DebugFormat(string format, params object[] args)
            {
                // Checks first so the string is formatted only when some logger takes Debug.
                if (IsEnabled(LogLevel.Debug))
                    Log(this, LogLevel.Debug, string.Format(CultureInfo.InvariantCulture, format, args), null);
            }

            public void DebugFormat(Exception exception)
            {
                Log(this, LogLevel.Debug, exception.Message, exception);
            }

            public void Info(object message)
            {
                Log(this, LogLevel.Info, message, null);
            }

            public void InfoFormat(string format, params object[] args)
            {
                if (IsEnabled(LogLevel.Info))
                    Log(this, LogLevel.Info, string.Format(CultureInfo.InvariantCulture, format, args), null);
            }

            public void Warn(object message)
            {
                Log(this, LogLevel.Warn, message, null);
            }

            public void Warn(object message, Exception exception)
            {
                Log(this, LogLevel.Warn, message, exception);
            }

            public void Error(object message)
            {
                Log(this, LogLevel.Error, message, null);
            }

            public void Error(object message, Exception exception)
            {
                Log(this, LogLevel.Error, message, exception);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                if (IsEnabled(LogLevel.Error))
                    Log(this, LogLevel.Error, string.Format(CultureInfo.InvariantCulture, format, args), null);
            }

            public void ErrorFormat(Exception exception)
            {
                Log(this, LogLevel.Error, exception.Message, exception);
            }

            public void Fatal(object message)
            {
                Log(this, LogLevel.Fatal, message, null);
            }

            public void Fatal(object message, Exception exception)
            {
                Log(this, LogLevel.Fatal, message, exception);
            }
        }
    }
}
