using System;

namespace velneNex.Umbrella
{
    /// <summary>
    /// An observable that stands for a value computed asynchronously; it adds no members, so any
    /// Rx operator applies to it.
    /// </summary>
    public interface IAsyncValue<out T> : IObservable<T>
    {
    }
}
