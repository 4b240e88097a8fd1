using System;

namespace velneNex.Umbrella.Logging
{
    /// <summary>
    /// A named logger; the Format methods format with the invariant culture, and given only an
    /// exception they log its message and the exception.
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        bool IsDebugEnabled { get; }

        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(Exception exception);

        void Info(object message);
        void InfoFormat(string format, params object[] args);

        void Warn(object message);
        void Warn(object message, Exception exception);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(Exception exception);

        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }
}
