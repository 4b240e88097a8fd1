using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Extensions
{
    public static class FunctionExtensions
    {
        /// <summary>
        /// Calls the function once per argument and answers later calls from the results kept;
        /// not thread-safe.
        /// </summary>
        public static Func<T, TResult> AsMemoized<T, TResult>(this Func<T, TResult> function)
        {
            var results = new Dictionary<T, TResult>();
            return argument => results.FindOrCreate(argument, () => function(argument));
        }

        /// <summary>
        /// As AsMemoized, under a lock, so concurrent calls run the function once per argument.
        /// </summary>
        public static Func<T, TResult> AsLockedMemoized<T, TResult>(this Func<T, TResult> function)
        {
            var memoized = function.AsMemoized();
            var sync = new object();
            return argument =>
            {
                lock (sync)
                    return memoized(argument);
            };
        }
    }
}
