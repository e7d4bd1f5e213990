/*
 * XAML markup extension that looks up Text as a key in the AppResources resource file for the
 * device culture and returns the localized string. It falls back to the key itself when no entry
 * exists and to an empty string when Text is null.
 */
using Com.BribeRa.LiveMeetings.Core.Services;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private readonly CultureInfo ci;
        const string ResourceId = "Com.BribeRa.LiveMeetings.Core.Resources.AppResources";

        public TranslateExtension()
        {
            // The culture is read once per extension instance, through the platform
            // ILocalizeService.
            ci = DependencyService.Get<ILocalizeService>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }

            var translation = new ResourceManager(ResourceId, typeof(TranslateExtension)
                .GetTypeInfo().Assembly).GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }
    }
}
