// Stand-in for FFImageLoading.Transformations (not served): the settings the app gives a
// transformation, kept so a view can read them; no picture is drawn here.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public bool EnableSolidColor { get; set; }

        public string HexColor { get; set; }

        public string Key => "Tint" + HexColor;
    }

    public class CircleTransformation : ITransformation
    {
        public string Key => "Circle";
    }
}
