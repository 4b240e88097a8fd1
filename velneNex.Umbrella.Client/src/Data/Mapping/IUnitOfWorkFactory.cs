namespace velneNex.Umbrella.Client.Data.Mapping
{
    /// <summary>
    /// Builds units of work.
    /// </summary>
    public interface IUnitOfWorkFactory
    {
        /// <summary>
        /// A nested UnitOfWork will look in its parent for a match.
        /// </summary>
        IUnitOfWork Create();
    }
}
