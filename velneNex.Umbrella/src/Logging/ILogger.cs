namespace velneNex.Umbrella.Logging
{
    /// <summary>
    /// A log output, registered through the ILoggerRepository.
    /// </summary>
    public interface ILogger
    {
        void Log(LoggingEvent loggingEvent);

        /// <summary>
        /// The lowest level this logger receives.
        /// </summary>
        LogLevel LogLevel { get; }

        string Name { get; }
    }
}
