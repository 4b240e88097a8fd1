using velneNex.Umbrella.Context;

namespace velneNex.Umbrella
{
    /// <summary>
    /// Something that owns a context, such as a view model or a model attached to one.
    /// </summary>
    public interface IContextProvider
    {
        IContext Context { get; }
    }

    public static class ContextProviderExtensions
    {
        /// <summary>
        /// Attaches the provider's context below the parent's, so it sees what the parent publishes.
        /// </summary>
        public static void AttachTo(this IContextProvider provider, IContextProvider parent)
        {
            provider.Context.AttachTo(parent.Context);
        }
    }
}
