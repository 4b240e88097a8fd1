/*
 * Adapter that forwards framework logging events to log4net. The constructor loads the XML
 * configuration file and watches it for changes. Each Log call builds a native event under a
 * logger named after the event source, maps the level, and turns the message and exception into
 * strings.
 */
namespace ApplicationFramework.Logging
{
    using System.IO;
    using log4net;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;
    using Level = log4net.Core.Level;
    using LoggingEvent = log4net.Core.LoggingEvent;
    using LoggingEventData = log4net.Core.LoggingEventData;

    public class Log4netAppender : ILogger
    {
        /// <summary>
        /// Used only to answer LogLevel; events themselves go to the logger for their source.
        /// </summary>
        private log4net.ILog _nativeLogger = log4net.LogManager.GetLogger("Log4netAppender");

        public Log4netAppender(string configurationFileName)
        {
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(configurationFileName));
        }

        public void Log(velneNex.Umbrella.Logging.LoggingEvent loggingEvent)
        {
            var nativeLogger = log4net.LogManager.GetLogger(loggingEvent.Source.Name);

            var eventData = new LoggingEventData
            {
                Level = this.MapLevel(loggingEvent.Level),
                Message = loggingEvent.Message.ToString(),
                ThreadName = loggingEvent.ThreadName,
                LoggerName = loggingEvent.Source.Name,
                TimeStamp = System.DateTime.Now,
                ExceptionString = loggingEvent.Exception.SelectOrDefault(e => e.ToString())
            };

            nativeLogger.Logger.Log(new LoggingEvent(eventData));
        }

        private Level MapLevel(LogLevel logLevel)
        {
            switch(logLevel)
            {
                case LogLevel.Debug:
                    return Level.Debug;
                case LogLevel.Error:
                    return Level.Error;
                case LogLevel.Fatal:
                    return Level.Fatal;
                case LogLevel.Info:
                    return Level.Info;
                case LogLevel.Warn:
                    return Level.Warn;
                // Any other level throws NotSupportedException, so Log fails for that event.
                default:
                    throw new System.NotSupportedException();
            }
        }

        public LogLevel LogLevel
        {
            get
            {
                // Reports Debug when debug output is enabled for this fixed logger and Error
                // otherwise. Info and Warn are never reported.
                return this._nativeLogger.IsDebugEnabled ? LogLevel.Debug : LogLevel.Error;
            }
        }

        public string Name
        {
            get { return "log4netAppended"; }
        }
    }
}
