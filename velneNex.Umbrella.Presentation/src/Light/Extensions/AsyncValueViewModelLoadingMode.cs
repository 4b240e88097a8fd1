namespace velneNex.Umbrella.Presentation.Light.Extensions
{
    public enum AsyncValueViewModelLoadingMode : byte
    {
        /// <summary>
        /// Use the decorated attribute values
        /// </summary>
        Recommended,

        /// <summary>
        /// Same as Recommended: the view model's mode falls back to the global default.
        /// </summary>
        Default = Recommended,

        /// <summary>
        /// Force waiting for the view to be loaded before loading the data.
        /// </summary>
        ViewLoaded,

        /// <summary>
        /// Valid only with a decorated attribute in sequential mode.
        /// Force waiting for the parent property to be loaded before loading the data.
        /// </summary>
        /// <remarks>
        /// Ignored if no decorated attribute is applied
        /// </remarks>
        Sequential,

        /// <summary>
        /// No loading gate is applied, no matter the decorated attribute values.
        /// </summary>
        NoLoadingGate
    }
}
