/*
 * Declares formatting of an elapsed TimeSpan into a string for a culture, with a byte-backed mode
 * that defaults to Past.
 */
using System;
using System.Globalization;

namespace velneNex.Umbrella.Views.Converters.PrettyDate
{
    public interface IPrettyDateFormatter
    {
        string Format(
            TimeSpan elapsed,
            CultureInfo culture,
            PrettyDateMode mode = PrettyDateMode.Past);
    }

    public enum PrettyDateMode : byte
    {
        Past = 0,
        Neutral = 1,
    }
}
