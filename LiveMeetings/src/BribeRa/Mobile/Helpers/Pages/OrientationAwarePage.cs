using Xamarin.Forms;

namespace BribeRa.Mobile.Helpers.Pages
{
    public enum PageOrientation
    {
        Landscape,
        Portrait
    }

    /// <summary>
    /// A page that lays itself out again when its width and height swap places: the orientation is
    /// worked out from each size it is given, and ConfigureForLandscape or ConfigureForPortrait runs
    /// when it changes.
    /// </summary>
    public class OrientationAwarePage : ContentPage
    {
        private double lastWidth = -1;
        private double lastHeight = -1;

        public PageOrientation DeviceOrientation { get; private set; } = PageOrientation.Portrait;

        public bool IsLandscape => DeviceOrientation == PageOrientation.Landscape;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width <= 0 || height <= 0 || (width == lastWidth && height == lastHeight))
            {
                return;
            }
            bool first = lastWidth < 0;
            lastWidth = width;
            lastHeight = height;

            var orientation = width > height ? PageOrientation.Landscape : PageOrientation.Portrait;
            if (first || orientation != DeviceOrientation)
            {
                DeviceOrientation = orientation;
                if (IsLandscape)
                {
                    ConfigureForLandscape();
                }
                else
                {
                    ConfigureForPortrait();
                }
            }
        }

        public virtual void ConfigureForLandscape()
        {
        }

        public virtual void ConfigureForPortrait()
        {
        }
    }
}
