/*
 * Shows a cached image tinted as a solid fill in the theme's primary color, with bitmap
 * optimizations on; the tint hex is read from the theme when the transformation is added.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using BribeRa.Mobile.Helpers.Colors;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
  public class ThemeImage : CachedImage
  {
    private bool TransformationSet;

    public ThemeImage()
    {
      BitmapOptimizations = true;
      Transformations.Add(new TintTransformation
      {
        EnableSolidColor = true,
        HexColor = ColorUtil.ColorToHex(Theme.ThemeHelper.Theme.PrimaryColor)
      });
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
      base.OnPropertyChanged(propertyName);
      // The flag limits this to the first Source change, so later source changes append no more
      // tint transformations.
      if (Equals(propertyName, SourceProperty.PropertyName) && !TransformationSet)
      {
        TransformationSet = true;
        Transformations.Add(new TintTransformation
        {
          EnableSolidColor = true,
          HexColor = ColorUtil.ColorToHex(Theme.ThemeHelper.Theme.PrimaryColor)
        });
      }
    }
  }
}
