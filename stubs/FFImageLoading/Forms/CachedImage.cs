// Stand-in for FFImageLoading.Forms (not served): CachedImage is a plain Xamarin.Forms Image
// with the options and transformation list the app sets; nothing is cached or transformed.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public bool BitmapOptimizations { get; set; }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
