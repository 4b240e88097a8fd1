using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace velneNex.Umbrella.Extensions
{
    public static class StringExtensions
    {
        public static string InvariantCultureFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Fills the placeholders of the format with the arguments, like string.Format.
        /// </summary>
        public static string Inject(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// False for null and for the empty string.
        /// </summary>
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string JoinBy(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// Removes the prefix once when the string starts with it; otherwise returns the string as
        /// is.
        /// </summary>
        public static string TrimStart(this string value, string prefix, StringComparison comparison)
        {
            return value.StartsWith(prefix, comparison) ? value.Substring(prefix.Length) : value;
        }

        /// <summary>
        /// Removes the suffix once when the string ends with it; otherwise returns the string as is.
        /// </summary>
        public static string TrimEnd(this string value, string suffix, StringComparison comparison)
        {
            return value.EndsWith(suffix, comparison) ? value.Substring(0, value.Length - suffix.Length) : value;
        }

        public static StringBuilder AppendLineInvariant(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendLine(format.InvariantCultureFormat(args));
        }
    }
}
