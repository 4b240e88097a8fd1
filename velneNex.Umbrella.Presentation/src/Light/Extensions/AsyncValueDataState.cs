namespace velneNex.Umbrella.Presentation.Light.Extensions
{
    /// <summary>
    /// Values are grouped: 0s are setup, 100s are loading, 200s are outcomes.
    /// </summary>
    public enum AsyncValueDataState : byte
    {
        NotInitialized = 0,
        Initialized = 1,

        Waiting = 100,
        Refreshing = 101,

        /// <summary>
        /// Start of the outcome range: every state from here upward counts as completed.
        /// </summary>
        Completed = 200,

        ValuePresent = 200,
        Empty = 201,

        /// <summary>
        /// An outcome whose value is out of date.
        /// </summary>
        Stale = 202,

        /// <summary>
        /// In the same 200 range as the other outcomes.
        /// </summary>
        Error = 210
    }
}
