using System;
using System.Diagnostics;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The logger named after the runtime type of the object.
        /// </summary>
        public static ILog Log(this object source)
        {
            return LogManager.GetLogger(source.GetType());
        }

        /// <summary>
        /// Runs the action only when the value is not null.
        /// </summary>
        public static void Maybe<T>(this T source, Action<T> action)
        {
            if (source != null)
                action(source);
        }

        /// <summary>
        /// Runs the action only when the value is a T; null and other types are skipped.
        /// </summary>
        public static void Maybe<T>(this object source, Action<T> action)
        {
            if (source is T)
                action((T)source);
        }

        public static TResult SelectOrDefault<T, TResult>(this T source, Func<T, TResult> selector)
        {
            return source.SelectOrDefault(selector, default(TResult));
        }

        /// <summary>
        /// The selector's result, or defaultValue when the value is null; the selector is not called
        /// then.
        /// </summary>
        public static TResult SelectOrDefault<T, TResult>(this T source, Func<T, TResult> selector, TResult defaultValue)
        {
            return source != null ? selector(source) : defaultValue;
        }

        public static void WriteToDebug(this Exception exception, string message)
        {
            Debug.WriteLine("{0}: {1}", message, exception);
        }
    }
}
