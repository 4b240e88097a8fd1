/*
 * One log entry, built once per LogManager.Log call and passed unchanged to each logger whose
 * level admits it.
 */
using System;

namespace velneNex.Umbrella.Logging
{
    public class LoggingEvent
    {
        public LoggingEvent(ILog source, LogLevel level, object message, string threadName, Exception exception)
        {
            Source = source;
            Level = level;
            Message = message;
            ThreadName = threadName;
            Exception = exception;
        }

        public ILog Source { get; private set; }
        public LogLevel Level { get; private set; }
        public object Message { get; private set; }
        /// <summary>
        /// LogManager fills it with the thread's name or, if unnamed, its managed id.
        /// </summary>
        public string ThreadName { get; private set; }
        public Exception Exception { get; private set; }
    }
}
