using System;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella
{
    public static class Actions
    {
        public static readonly Action Null = () => { };

        /// <summary>
        /// The action runs once, on the first Dispose.
        /// </summary>
        public static IDisposable ToDisposable(Action action)
        {
            return action.ToDisposable();
        }
    }

    public static class Actions<T>
    {
        public static readonly Action<T> Null = _ => { };
    }
}
