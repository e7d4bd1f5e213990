/*
 * A button that keeps itself round: each size allocation sets the corner radius to half the
 * shorter side, and each change of ButtonColor is copied onto BackgroundColor.
 */
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
    /// <summary>
    /// A circular button filled with ButtonColor.
    /// </summary>
    public class RoundButton : Button
    {
        /// <summary>
        /// Only changes are copied; leaving ButtonColor at its default never touches
        /// BackgroundColor.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(
            nameof(ButtonColor), typeof(Color), typeof(RoundButton), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((RoundButton)bindable).BackgroundColor = (Color)newValue);

        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // For example, 120 by 45 gives 22.5, which is truncated to 22; a square button becomes
            // a full circle.
            CornerRadius = (int)(System.Math.Min(width, height) / 2);
        }
    }
}
