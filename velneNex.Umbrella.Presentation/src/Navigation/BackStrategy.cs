namespace velneNex.Umbrella.Presentation.Navigation
{
    /// <summary>
    /// Used to control back behavior (undesirable routing and double back)
    /// </summary>
    public enum BackStrategy : byte
    {
        /// <summary>
        /// Zero, so an unset BackStrategy value means Standard.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Same as Standard: the back stack is kept as it is.
        /// </summary>
        KeepBackStackIntact = Standard,

        /// <summary>
        /// No parameters allowed to pass back
        /// </summary>
        NoParameters = 1,

        /// <summary>
        /// No back allowed - Replaces
        /// </summary>
        NoBack = 2
    }
}
