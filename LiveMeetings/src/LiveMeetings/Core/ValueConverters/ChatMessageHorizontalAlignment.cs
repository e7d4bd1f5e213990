/*
 * Five one-way converters turn a bound bool into layout values for a chat message. True gives end
 * alignment, a Silver background, a 30-unit left margin and end-aligned time text. False gives
 * start alignment, White, a 30-unit right margin and start-aligned text. ChatMessageAlignment and
 * ChatMessageHorizontalAlignment return the same results. Each casts the value straight to bool,
 * so a null or non-bool value throws, and each ConvertBack throws NotSupportedException, so only
 * one-way bindings work.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ValueConverters
{
    public class ChatMessageAlignment : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueBool = (bool)value;
            // Starts from the false result and switches only when the flag is true.
            var layout = LayoutOptions.StartAndExpand;
            if (valueBool)
            {
                layout = LayoutOptions.EndAndExpand;
            }
            return layout;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ChatMessageBackgroundColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueBool = (bool)value;
            var color = Color.Silver;
            // The test is inverted here: true keeps Silver, false switches to White.
            if (!valueBool)
            {
                color = Color.White;
            }
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ChatMessageHorizontalAlignment : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueBool = (bool)value;
            var layout = LayoutOptions.StartAndExpand;
            if (valueBool)
            {
                layout = LayoutOptions.EndAndExpand;
            }
            return layout;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ChatMessagePadding : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueBool = (bool)value;
            // Thickness takes left, top, right, bottom. False gives (0, 0, 30, 0), a 30-unit gap
            // on the right; true gives (30, 0, 0, 0), which moves the gap to the left to match end
            // alignment.
            var thickness = new Thickness(0, 0, 30, 0);
            if (valueBool)
            {
                thickness = new Thickness(30, 0, 0, 0);
            }
            return thickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ChatTimeSentTextAlignment : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueBool = (bool)value;
            TextAlignment result = TextAlignment.Start;
            if (valueBool)
            {
                result = TextAlignment.End;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
