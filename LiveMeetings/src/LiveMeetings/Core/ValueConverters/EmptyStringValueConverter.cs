/*
 * Gives true when the bound string holds any non-whitespace character. A null string gives false,
 * a value that is not a string throws, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ValueConverters
{
    public class EmptyStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
