using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
    public interface INamedScheduler : IScheduler
    {
        /// <summary>
        /// Null for a scheduler at the top.
        /// </summary>
        INamedScheduler Parent { get; }

        string Name { get; }
    }
}
