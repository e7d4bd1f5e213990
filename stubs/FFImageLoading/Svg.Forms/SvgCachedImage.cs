// Stand-in for FFImageLoading.Svg.Forms (not served): an SVG image is a CachedImage here.
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}
