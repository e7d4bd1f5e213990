/*
 * A page whose background is rebuilt as a two-stop vertical gradient each time either colour
 * property changes. Both properties share one handler, which reads the current values of both.
 */
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    /// <summary>
    /// A page whose background runs from StartColor at the top to EndColor at the bottom.
    /// </summary>
    public class GradientContentPage : ContentPage
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            nameof(StartColor), typeof(Color), typeof(GradientContentPage), Color.Default, propertyChanged: OnColorChanged);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            nameof(EndColor), typeof(Color), typeof(GradientContentPage), Color.Default, propertyChanged: OnColorChanged);

        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        /// <summary>
        /// The handler reads both colours from the page instead of using newValue, so changing one
        /// colour keeps the other. No gradient exists until a colour actually changes.
        /// </summary>
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (GradientContentPage)bindable;
            // Points (0,0) and (0,1) are relative to the page, so the gradient runs from top to
            // bottom at any page size.
            page.Background = new LinearGradientBrush(
                new GradientStopCollection { new GradientStop(page.StartColor, 0), new GradientStop(page.EndColor, 1) },
                new Point(0, 0),
                new Point(0, 1));
        }
    }
}
