/*
 * Builds a display strategy for a WPF FrameworkElement from a given ISchedulers set.
 */
using System.Windows;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Contracts.Messaging
{
    public interface IAsyncMessaginServiceDisplayStrategyFactory
    {
        IAsyncMessaginServiceDisplayStrategy Create(ISchedulers schedulers, FrameworkElement element);
    }
}
