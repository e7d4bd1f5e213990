/*
 * Theme contract for a Xamarin.Forms app: it builds a ResourceDictionary and exposes colors,
 * paddings and font sizes.
 */
using Xamarin.Forms;
namespace Com.BribeRa.Mobile.Theme.Models
{
    public interface ITheme
    {
        /// <summary>
        /// This is the only member that builds something; all the others are read-only getters.
        /// </summary>
        ResourceDictionary InitializeTheme();
        Color PrimaryColor { get; }
        Color PrimaryColorDark { get; }
        Color AccentColor { get; }        
        Color PageBackgroundColor { get; }        
        Color HeaderTextColor { get; }
        Color PageTextColor { get; }
        Color ButtonTextColor { get; }        
        Color ListGroupHeaderTextColor { get; }
        Color ListGroupHeaderBackgroundColor { get; }
        /// <summary>
        /// Paddings and font sizes are plain ints, unlike the Color members.
        /// </summary>
        int InnerPadding { get; }
        int OuterPadding { get; }
        Color LoginGradientStart { get; }
        Color LoginGradientEnd { get; }
        int EntryLabelFontSize { get; }
        int EntryFontSize { get; }
        int FontSize { get; }
    }
}
