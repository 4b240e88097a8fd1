namespace velneNex.Umbrella.Context
{
    /// <summary>
    /// Instances shared along a chain of contexts: what a context publishes is seen by itself and by
    /// every context attached below it.
    /// </summary>
    public interface IContext
    {
        T GetInstance<T>();

        /// <summary>
        /// Publishes the instance under T, replacing what was published under T before.
        /// </summary>
        void Publish<T>(T instance);

        /// <summary>
        /// Makes the parent's instances visible through this context.
        /// </summary>
        void AttachTo(IContext parent);
    }
}
