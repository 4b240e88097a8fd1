namespace ApplicationFramework.Utilities.Status
{
    /// <summary>
    /// A progress source that combines the states of the sources it follows.
    /// </summary>
    public interface IStatusAggregator : IProgressSource
    {
    }
}
