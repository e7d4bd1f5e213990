/*
 * Maps a bound bool to an opacity: true shows the image fully at 1, false dims it to 0.4. A
 * non-bool value throws, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ValueConverters
{
    public class ImageOpacityValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool inputVal = (bool) value;
            double opacity = 1;
            if (!inputVal)
            {
                opacity = 0.4;
            }

            return opacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
