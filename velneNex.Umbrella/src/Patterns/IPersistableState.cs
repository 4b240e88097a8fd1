namespace velneNex.Umbrella.Patterns
{
    /// <summary>
    /// An object whose state a persistent store can save and later give back.
    /// </summary>
    public interface IPersistableState
    {
        object SaveState();

        void LoadState(object state);
    }
}
