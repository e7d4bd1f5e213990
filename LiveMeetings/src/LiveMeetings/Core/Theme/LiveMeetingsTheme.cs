/*
 * Supplies the app's look: LiveMeetingsTheme fixes the colors, paddings and font sizes that
 * BaseTheme asks for. ThemeHelper.InitializeTheme builds a new instance, keeps it in the static
 * Theme property and asks it for a ResourceDictionary. It then adds two implicit styles to that
 * dictionary: one for CheckBox on every platform and one for RoundButton on iOS only. The returned
 * dictionary therefore also carries the theme colors for those controls.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.Mobile.Theme;
using Com.BribeRa.Mobile.Theme.Models;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Theme
{
    public class LiveMeetingsTheme : BaseTheme
    {
        public LiveMeetingsTheme()
        {
        }


        public override Color PrimaryColor
        {
            get { return Color.FromHex("#389DC6"); }
        }
        public override Color PrimaryColorDark
        {
            get { return Color.FromHex("#276D8A"); }
        }
       
        public override Color AccentColor
        {
            get { return Color.FromHex("#C0392B"); }
        }
        public override Color PageBackgroundColor
        {
            get { return Color.FromHex("#ECF0F1"); }
        }
        public override Color HeaderTextColor
        {
            get { return Color.FromHex("#737373"); }
        }
        public override Color PageTextColor
        {
            get { return Color.FromHex("#737373"); }
        }
        public override Color ButtonTextColor
        {
            get { return Color.White; }
        }
        public override Color ListGroupHeaderTextColor
        {
            // Follows PrimaryColor, so overriding that one color also changes group headers.
            get { return PrimaryColor; }
        }
        public override int InnerPadding => 16;
        public override int OuterPadding => 16;
        public override Color LoginGradientStart
        {
            get
            {
                return Color.FromHex("#353B4A");
            }
        }
        public override Color LoginGradientEnd
        {
            get {
                // Same hex value as PrimaryColor but written out, so changing PrimaryColor leaves
                // the gradient end as it is.
                return Color.FromHex("#389DC6");
            }
        }
        
        public override int EntryFontSize => 14;
        public override int EntryLabelFontSize => 14;

        public override int FontSize => 16;

    }

    public static class ThemeHelper
    {
        public static ITheme Theme { get; set; }
        public static ResourceDictionary InitializeTheme()
        {
            // Each call replaces the shared Theme with a fresh instance before the dictionary is
            // built from it.
            Theme = new
            LiveMeetingsTheme();
            var rd = Theme.InitializeTheme();

            var checkboxStyle = new Style(typeof(CheckBox))
            {
                Setters =
                {
                    new Setter{
                        Property = CheckBox.ColorProperty,
                        Value = Theme.PrimaryColor
                    }
                }
            };

            // A Style added without a key becomes the implicit style for its target type, so each
            // CheckBox that sets no style of its own takes PrimaryColor.
            rd.Add(checkboxStyle);

            if ("iOS".Equals(Device.RuntimePlatform))
            {
                var roundButtonStyle = new Style(typeof(RoundButton))
                {
                    Setters =
                    {
                    new Setter{
                        Property = Button.BackgroundColorProperty,
                        Value = Theme.AccentColor
                    }
                }
                };
                rd.Add(roundButtonStyle);
            }
            return rd;
        }
    }

}
