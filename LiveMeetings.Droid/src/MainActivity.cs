/*
 * Android entry activity that starts the shared meeting app, optionally with a meeting link taken
 * from the launching intent, and reloads the app when a later intent arrives. OnCreate initializes
 * the platform libraries, parses any link in the intent and hands the resulting url to a new app
 * instance. OnNewIntent repeats that parsing for intents delivered to the running activity and
 * uses the meetingActive flag to decide whether a reload is needed. Static fields expose a
 * session, context and stream table to other code, and permission results are forwarded to
 * Essentials.
 */
using Android.App;
using System;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Com.Opentok.Android;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Generic;
using Com.BribeRa.LiveMeetings.Core;
using LiveMeetings.Analytics;
using BribeRa.Mobile.Droid.Renderers;
using Com.BribeRa.Mobile.Toasts.Droid;

namespace Com.BribeRa.LiveMeetings.Droid
{
    /// <summary>
    /// Because of SingleTask launch mode, a link opened while the app runs arrives through
    /// OnNewIntent rather than as a new activity. The listed configuration changes let rotation and
    /// resizing happen without recreating the activity, so OnCreate does not rerun and reload the
    /// app. Both filters accept links for the same two hosts, one through the custom scheme and one
    /// over http or https.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new string[] { Intent.ActionView },
              DataScheme = "tflivemeetings",
              DataHosts = new string[] { "meetings.app.example", "meetings.cert.example" },
              Categories = new string[] {
        Intent.CategoryDefault,
        Intent.CategoryBrowsable,
    },
        AutoVerify = true
    )]
    [IntentFilter(new string[] { Intent.ActionView },
              DataSchemes = new string[] { "http", "https" },
              DataHosts = new string[] { "meetings.app.example", "meetings.cert.example" },
              Categories = new string[] {
        Intent.CategoryDefault,
        Intent.CategoryBrowsable,
    },
        AutoVerify = true
    )]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Set to true whenever a link parses and never reset here, so after the first link a
        // launcher bring-to-front no longer reloads the app.
        private bool meetingActive = false;
        private static Session session = null;
        private static Context context = null;

        // Stream resolves to the OpenTok type, since System.IO is not imported. The dictionary is
        // static and public, so it outlives any single app instance.
        public static Dictionary<string, Stream> Streams = new Dictionary<string, Stream>();
        public static Session Session { get => session; set => session = value; }
        public static new Context Context { get => context; set => context = value; }


        protected override void OnCreate(Bundle bundle)
        {
            // Assigned before base.OnCreate runs so the Forms activity picks up these layouts.
            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);
            // Context is set before Forms.Init, so code running during Forms startup can already
            // read it.
            Context = this;
            Xamarin.Forms.Forms.Init(this, bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            ColorPickerRenderer.Init();
            ToastNotificatorImplementation.Init(this);
            // Registered so shared code can resolve the toast implementation through
            // DependencyService.
            DependencyService.Register<ToastNotificatorImplementation>();


            // Copies each view's StyleId into the native ContentDescription, making the id visible
            // to tools that read that property, such as accessibility services and UI automation.
            Forms.ViewInitialized += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(e.View.StyleId) && e.NativeView != null)
                {
                    e.NativeView.ContentDescription = e.View.StyleId;
                }
            };

            // An empty url starts the app with no meeting. If parsing throws, url stays empty,
            // meetingActive stays false and the error is reported.
            var url = "";
            if (this.Intent != null && this.Intent.Data != null)
            {
                Android.Util.Log.Debug("URL", this.Intent.DataString);
                AnalyticsHelper.Track("LaunchingFromUrl", new Dictionary<string, string>() { { "URL", this.Intent.DataString } });
                try
                {
                    url = Com.BribeRa.LiveMeetings.Core.Util.UrlParser.ParseUrl(this.Intent.DataString);
                    meetingActive = true;
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.Report("UrlInvalidForLiveMeeting", ex);
                }
            }

            this.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            // Switches from the splash theme to the main theme before the app loads, so the splash
            // theme shows only during startup.
            this.SetTheme(Resource.Style.MainTheme);

            LoadApplication(new LiveMeetingsApp(url));
        }


        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            AnalyticsHelper.Track("OnNewIntent", new Dictionary<string, string>() { { "URL", intent.DataString } });

            var url = "";
            // Unlike OnCreate, this also requires a non-blank DataString before parsing.
            if (intent != null && intent.Data != null && !String.IsNullOrWhiteSpace(intent.DataString))
            {
                Android.Util.Log.Debug("URL", intent.DataString);
                AnalyticsHelper.Track("LaunchingFromUrl", new Dictionary<string, string>() { { "URL", intent.DataString } });
                try
                {
                    url = Com.BribeRa.LiveMeetings.Core.Util.UrlParser.ParseUrl(intent.DataString);
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.Report("UrlInvalidForLiveMeeting", ex);
                }
            }
            // A parsed link always reloads the app, even during a meeting. With no link, a
            // launcher bring-to-front reloads only while no meeting is marked active. The running
            // app's socket is closed first, so its meeting no longer reaches the new app.
            if (!string.IsNullOrWhiteSpace(url))
            {
                AnalyticsHelper.Track("JoinPageFlow");

                meetingActive = true;
                LiveMeetingsApp.SocketServer.Disconnect();
                LoadApplication(new LiveMeetingsApp(url));
            }
            else if (intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
            {
                if (!meetingActive)
                {
                    AnalyticsHelper.Track("LauncherFlow");

                    LiveMeetingsApp.SocketServer.Disconnect();
                    LoadApplication(new LiveMeetingsApp());
                }
                else
                {
                    AnalyticsHelper.Track("MeetingAlreadyActive");
                }

            }

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials must receive the result to complete its own pending permission requests;
            // the base call then handles the rest.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
