using Xamarin.Forms;

namespace BribeRa.Mobile.Helpers.Colors
{
    public static class ColorUtil
    {
        /// <summary>
        /// "#RRGGBB"; the alpha channel is dropped.
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }
    }
}
