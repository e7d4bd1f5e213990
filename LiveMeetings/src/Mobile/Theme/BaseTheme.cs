/*
 * Subclasses supply the raw values as abstract properties; InitializeTheme reads them all once
 * into a ResourceDictionary of plain values and of Styles built by the private Style helper.
 * Colour and number values are copied in when the dictionary is built, so a theme whose values
 * change later needs the dictionary built again. Each style sits under its own key from
 * ThemeConstants, so it only applies to elements that name that key.
 */
using Com.BribeRa.Mobile.Theme.Models;
using Xamarin.Forms;

namespace Com.BribeRa.Mobile.Theme
{
    /// <summary>
    /// Turns a theme's values into the colours and styles that pages look up by the keys of
    /// ThemeConstants.
    /// </summary>
    public abstract class BaseTheme : ITheme
    {
        public abstract Color PrimaryColor { get; }
        public abstract Color PrimaryColorDark { get; }
        public abstract Color AccentColor { get; }
        public abstract Color PageBackgroundColor { get; }
        public abstract Color HeaderTextColor { get; }
        public abstract Color PageTextColor { get; }
        public abstract Color ButtonTextColor { get; }
        public abstract Color ListGroupHeaderTextColor { get; }
        /// <summary>
        /// Group headers take the page background unless a theme overrides this, the only value
        /// here with a default.
        /// </summary>
        public virtual Color ListGroupHeaderBackgroundColor => PageBackgroundColor;
        public abstract int InnerPadding { get; }
        public abstract int OuterPadding { get; }
        public abstract Color LoginGradientStart { get; }
        public abstract Color LoginGradientEnd { get; }
        public abstract int EntryLabelFontSize { get; }
        public abstract int EntryFontSize { get; }
        public abstract int FontSize { get; }

        /// <summary>
        /// The collection initializer calls Add for each entry, so a key listed twice makes
        /// ResourceDictionary throw; an override that adds entries must use keys not already
        /// present.
        /// </summary>
        public virtual ResourceDictionary InitializeTheme()
        {
            return new ResourceDictionary
            {
                { ThemeConstants.PrimaryColorKey, PrimaryColor },
                { ThemeConstants.PrimaryDarkColorKey, PrimaryColorDark },
                { ThemeConstants.AccentColorKey, AccentColor },
                { ThemeConstants.BackgroundColorKey, PageBackgroundColor },
                { ThemeConstants.HeaderTextColorKey, HeaderTextColor },
                { ThemeConstants.PageTextColorKey, PageTextColor },
                { ThemeConstants.ButtonTextColorKey, ButtonTextColor },
                { ThemeConstants.OverlayOpaqueColorKey, Color.FromRgba(0, 0, 0, 0.6) },
                { ThemeConstants.InnerPaddingKey, InnerPadding },
                { ThemeConstants.OuterPaddingKey, OuterPadding },
                { ThemeConstants.NavigationPageKey, Style(typeof(Page), (VisualElement.BackgroundColorProperty, PageBackgroundColor)) },
                { ThemeConstants.PageScrollContainerKey, Style(typeof(ScrollView), (Layout.PaddingProperty, new Thickness(OuterPadding))) },
                { ThemeConstants.PageFrameContentKey, Style(typeof(Frame), (Layout.PaddingProperty, new Thickness(InnerPadding)), (VisualElement.BackgroundColorProperty, Color.White)) },
                { ThemeConstants.ErrorTextKey, Style(typeof(Label), (Label.TextColorProperty, AccentColor), (Label.FontSizeProperty, (double)FontSize)) },
                { ThemeConstants.CopyrightTextKey, Style(typeof(Label), (Label.TextColorProperty, Color.White), (Label.HorizontalTextAlignmentProperty, TextAlignment.Center)) },
                { ThemeConstants.EntryLabelKey, Style(typeof(Label), (Label.TextColorProperty, PageTextColor), (Label.FontSizeProperty, (double)EntryLabelFontSize)) },
                { ThemeConstants.PrimaryColorTextKey, Style(typeof(Label), (Label.TextColorProperty, PrimaryColor)) },
                { ThemeConstants.ListGroupHeaderTextKey, Style(typeof(Label), (Label.TextColorProperty, ListGroupHeaderTextColor), (Label.FontAttributesProperty, FontAttributes.Bold)) },
                { ThemeConstants.ListGroupHeaderKey, Style(typeof(StackLayout), (VisualElement.BackgroundColorProperty, ListGroupHeaderBackgroundColor), (Layout.PaddingProperty, new Thickness(InnerPadding, 8))) },
                { ThemeConstants.PrimaryColorBackgroundKey, Style(typeof(StackLayout), (VisualElement.BackgroundColorProperty, PrimaryColor)) },
                { ThemeConstants.SecondaryButtonKey, Style(typeof(Button), (Button.TextColorProperty, PrimaryColor), (VisualElement.BackgroundColorProperty, Color.Transparent)) },
            };
        }

        /// <summary>
        /// Builds one Setter per pair, in the order given, on a Style for the target type.
        /// </summary>
        private static Style Style(System.Type targetType, params (BindableProperty Property, object Value)[] setters)
        {
            var style = new Style(targetType);
            foreach (var setter in setters)
            {
                style.Setters.Add(new Setter { Property = setter.Property, Value = setter.Value });
            }
            return style;
        }
    }
}
