/*
 * Extends the WPF IValueConverter with a method that takes the same four conversion arguments and
 * returns a TimeSpan.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace velneNex.Umbrella.Views.Converters
{
    public interface IAutoRefreshConverter : IValueConverter
    {
        TimeSpan GetNextUpdateInterval(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture);
    }
}
