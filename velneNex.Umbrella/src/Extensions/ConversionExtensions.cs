using System.ComponentModel;
using System.Globalization;

namespace velneNex.Umbrella.Extensions
{
    public static class ConversionExtensions
    {
        public static StringConversion Conversion(this string value)
        {
            return new StringConversion(value);
        }
    }

    /// <summary>
    /// Converts a string through the TypeConverter of the target type (numbers, bool, enums, dates,
    /// Guid, TimeSpan, nullables...). A null string gives default(T).
    /// </summary>
    public class StringConversion
    {
        private readonly string _value;

        public StringConversion(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Reads the value with the invariant culture, the culture values are stored with.
        /// </summary>
        public T To<T>()
        {
            return To<T>(CultureInfo.InvariantCulture);
        }

        public T To<T>(CultureInfo culture)
        {
            if (_value == null)
                return default(T);

            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, culture, _value);
        }
    }
}
