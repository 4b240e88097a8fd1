namespace velneNex.Umbrella.Logging
{
    /// <summary>
    /// In rising order; a logger receives the events at its own level and above.
    /// </summary>
    public enum LogLevel
    {
        All,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
