// Stand-in for the device services the Android project registers with DependencyService, for the
// image and colour-picker renderers' Init, and for Xamarin.Essentials' Android Platform class.
// Toasts are printed; contacts are the "contacts" of the JSON file LIVEMEETINGS_CONTACTS names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.Mobile.Toasts;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.BribeRa.LiveMeetings.Droid.Services
{
    public static class DeviceServices
    {
        public static void Register()
        {
            DependencyService.Register<ILocalizeService, LocalizeService>();
            DependencyService.Register<IAppInfo, AppInfo>();
            DependencyService.RegisterSingleton<IOpenTokService>(OpenTokService.Current);
            DependencyService.Register<IToasterService, ToasterService>();
            DependencyService.Register<IContactService, ContactService>();
            DependencyService.RegisterSingleton<IToolbarItemBadgeService>(new ToolbarItemBadgeService());
        }
    }

    /// <summary>
    /// The device culture is LIVEMEETINGS_CULTURE, en-US by default.
    /// </summary>
    public class LocalizeService : ILocalizeService
    {
        public CultureInfo GetCurrentCultureInfo() => new CultureInfo(Environment.GetEnvironmentVariable("LIVEMEETINGS_CULTURE") ?? "en-US");
    }

    public class AppInfo : IAppInfo
    {
        public string AppName => "LiveMeetings";

        public int Build => 1;

        public string Version => "1.0";
    }

    /// <summary>
    /// Stand-in for the OpenTok video session: it keeps the session it was given.
    /// </summary>
    public class OpenTokService : IOpenTokService
    {
        public static OpenTokService Current { get; } = new OpenTokService();

        public string SessionId { get; private set; }

        public string Token { get; private set; }

        public Task<bool> CreateSession(string sessionId, string token)
        {
            SessionId = sessionId;
            Token = token;
            return Task.FromResult(!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(token));
        }

        public void Disconnect()
        {
            SessionId = null;
            Token = null;
        }
    }

    public class ToasterService : IToasterService
    {
        public void LongAlert(string message) => Host.Write("TOAST: " + message);

        public void ShortAlert(string message) => Host.Write("TOAST: " + message);
    }

    public class ContactService : IContactService
    {
        public Task<IEnumerable<UserContact>> All()
        {
            var path = Environment.GetEnvironmentVariable("LIVEMEETINGS_CONTACTS");
            IEnumerable<UserContact> contacts = string.IsNullOrEmpty(path) || !File.Exists(path)
                ? new List<UserContact>()
                : JObject.Parse(File.ReadAllText(path))["contacts"].ToObject<List<UserContact>>();
            return Task.FromResult(contacts);
        }

        public void Clear()
        {
        }
    }

    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor) =>
            Host.Write("BADGE: " + item.Text + " " + value);
    }
}

namespace Com.BribeRa.Mobile.Toasts.Droid
{
    public class ToastNotificatorImplementation : IToastNotificator
    {
        public static void Init(global::Android.App.Activity activity)
        {
        }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            Host.Write("TOAST " + type + ": " + title + (string.IsNullOrEmpty(title) ? "" : " | ") + description);
            return Task.FromResult(false);
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace BribeRa.Mobile.Droid.Renderers
{
    public static class ColorPickerRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Empty in this stub; Xamarin.Essentials' Platform.Init records the current activity for
        /// later calls.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        /// <summary>
        /// Empty in this stub; Xamarin.Essentials completes any pending permission request here, so
        /// in the stub such a request never gets its result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
