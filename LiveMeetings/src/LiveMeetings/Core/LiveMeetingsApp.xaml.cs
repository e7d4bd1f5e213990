/*
 * Serves as the root of the meeting app. The constructor sets the UI culture and build number,
 * starts App Center and analytics, loads the theme, and creates one socket server whose connection
 * events feed analytics logs, main-thread toasts and a re-subscribe to the current meeting. It
 * then chooses the first page: a join page, or a login page that calls back into Login. Static
 * properties read and write fields on the instance held in Application.Current. Joining a meeting
 * swaps in a phone or tablet meetings page, and leaving it or logging out disconnects the socket
 * server and returns to the login page.
 */
using System;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.SocketServer;
using Com.BribeRa.LiveMeetings.Core.Theme;
using Com.BribeRa.Mobile.SocketServer;
using Com.BribeRa.Mobile.SocketServer.SocketIo;
using Com.BribeRa.Mobile.Toasts;
using LiveMeetings.Analytics;
using LiveMeetings.Constants;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveMeetingsApp : Application
    {
        public static string ApplicationName => "live-meetings";

        /// <summary>
        /// Filled from the platform build number in the constructor.
        /// </summary>
        private int version;
        /// <summary>
        /// Like the other static accessors here, this casts Application.Current to this class, so
        /// it only works once this instance is Current; any other Application type throws
        /// InvalidCastException.
        /// </summary>
        public static int Version
        {
            get { return ((LiveMeetingsApp)Current).version; }
            set { ((LiveMeetingsApp)Current).version = value; }
        }

        private global::BribeRa.Mobile.WebServices.Models.Member member { get; set; }
        public static global::BribeRa.Mobile.WebServices.Models.Member Member
        {
            get { return ((LiveMeetingsApp)Current).member; }
            set { ((LiveMeetingsApp)Current).member = value; }
        }

        private global::BribeRa.Mobile.WebServices.Models.AuthToken token { get; set; }
        public static global::BribeRa.Mobile.WebServices.Models.AuthToken Token
        {
            get { return ((LiveMeetingsApp)Current).token; }
            set { ((LiveMeetingsApp)Current).token = value; }
        }

        private IServer server { get; set; }
        /// <summary>
        /// Read-only outside the class; the single server instance is created in the constructor
        /// and kept for the app's lifetime.
        /// </summary>
        public static IServer SocketServer
        {
            get { return ((LiveMeetingsApp)Current).server; }
        }

        /// <summary>
        /// Used when the socket server connects or reconnects, so a meeting set here before the
        /// connection completes is subscribed automatically.
        /// </summary>
        private string currentMeetingId;
        public static string CurrentMeetingId
        {
            get { return ((LiveMeetingsApp)Current).currentMeetingId; }
            set { ((LiveMeetingsApp)Current).currentMeetingId = value; }
        }

        public LiveMeetingsApp(string meetingId = null, bool fromLink = false)
        {
            InitializeComponent();

            AppResources.Culture = DependencyService.Get<ILocalizeService>().GetCurrentCultureInfo();

            version = DependencyService.Get<IAppInfo>().Build;

            // App Center is started before analytics is initialized and before any socket events
            // can be logged.
            AppCenter.Start("android={android-app-secret};ios={ios-app-secret}", typeof(Analytics), typeof(Crashes));

            AnalyticsProvider.InitializeAnalytics(null);

            // The theme is loaded before any page is built, because buildLoginPage and
            // JoinMeetingFromJoinPage read theme colors for their navigation bars.
            Resources = ThemeHelper.InitializeTheme();

            server = new SocketIoServer();
            server.Connected += () =>
            {
                AnalyticsHelper.JustLog("SocketServerConnected", null);
                // Runs on every fresh connection; SubscribeToMeeting does nothing if no meeting id
                // has been set yet.
                SubscribeToMeeting(currentMeetingId);
            };
            server.Disconnected += () =>
            {
                AnalyticsHelper.JustLog("SocketServerDisconnected", null);
            };
            server.Reconnected += (sender, args) =>
            {
                AnalyticsHelper.JustLog("SocketServerReconnected", new System.Collections.Generic.Dictionary<string, string>() {
                    { "Attempt", args.Attempt.ToString() }
                });
                // Toasts are marshalled to the main thread because socket events may arrive on
                // another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToastReconnectSuccess(AppResources.MeetingConnectedMessage);
                });
                // Subscriptions are sent again after a reconnect.
                SubscribeToMeeting(currentMeetingId);
            };
            server.Reconnecting += (sender, args) =>
            {
                AnalyticsHelper.JustLog("SocketServerReconnecting", new System.Collections.Generic.Dictionary<string, string>() {
                    { "Attempt", args.Attempt.ToString() }
                });
                // Only the first attempt shows a toast, so a run of attempts (1, 2, 3…) produces
                // one disconnect notice rather than one per try.
                if (args.Attempt == 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToastDisconnected(string.Format(AppResources.MeetingDisconnectMessage));
                    });
                }
            };
            server.ReconnectAttempt += () =>
            {
                AnalyticsHelper.JustLog("SocketServerReconnectAtempt", null);
            };
            server.ConnectionError += (sender, args) =>
            {
                AnalyticsHelper.JustLog("SocketServerConnectionError", new System.Collections.Generic.Dictionary<string, string>() {
                    { "Error", args.Error.ToString() }
                });
            };
            server.ReconnectionError += (sender, args) =>
            {
                AnalyticsHelper.JustLog("SocketServerReconnectionError", new System.Collections.Generic.Dictionary<string, string>() {
                    { "Error", args.Error.ToString() }
                });
            };
            server.ConnectionTimeout += () =>
            {
                AnalyticsHelper.Track("SocketServerTimeout", null);
            };
            server.ReconnectionFailed += () =>
            {
                AnalyticsHelper.Track("SocketServerReconnectFailed", null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToastReconnectFailed(AppResources.MeetingReconnectFailMessage);
                });
            };
            server.EventError += (sender, args) =>
            {
                AnalyticsHelper.Track("SocketServerEventError", new System.Collections.Generic.Dictionary<string, string>() {
                    { "Error", args.Error.ToString() }
                });
            };

            // A link launch opens the join page with a null id, ignoring meetingId. Otherwise a
            // blank or whitespace id leads to login and any other id opens the join page for it.
            if (fromLink)
            {
                LoadFromMeetingId(null);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(meetingId))
                {
                    buildLoginPage();
                }
                else
                {
                    LoadFromMeetingId(meetingId);
                }
            }
        }

        /// <summary>
        /// Replaces the whole resource dictionary and rebuilds the main page opened on Settings, so
        /// the previous page stack is discarded.
        /// </summary>
        public static void UpdateTheme()
        {
            Current.Resources = ThemeHelper.InitializeTheme();
            Current.MainPage = new MainPage(StartPage.Settings);
        }

        public void LoadFromMeetingId(string meetingId)
        {
            MainPage = new JoinMeetingPage(meetingId);
        }

        /// <summary>
        /// Emits only when the server reports it is connected and the id is not blank; otherwise
        /// nothing is sent and currentMeetingId is left as it was.
        /// </summary>
        private void SubscribeToMeeting(string id)
        {
            if (server.IsConnected() && !string.IsNullOrWhiteSpace(id))
            {
                currentMeetingId = id;
                server.Emit(SocketEventType.Subscribe, string.Format(SocketEventType.SubscribeMessage, id));
            }
        }

        /// <summary>
        /// Only phones and tablets are handled; on any other idiom MainPage stays unchanged. Both
        /// branches wire the same LeaveMeeting handler: disconnect video, disconnect the socket,
        /// clear the meeting id, then show login.
        /// </summary>
        public void JoinMeetingFromJoinPage(Meeting meeting)
        {
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                MeetingsPage meetingsPage = new MeetingsPage(meeting);
                meetingsPage.LeaveMeeting += () => {
                    DependencyService.Get<IOpenTokService>().Disconnect();
                    server.Disconnect();
                    currentMeetingId = null;
                    buildLoginPage();
                };
                MainPage = new NavigationPage(meetingsPage)
                {
                    BarBackgroundColor = ThemeHelper.Theme.PrimaryColor,
                    BarTextColor = Color.White
                };
            }
            else if (Device.Idiom.Equals(TargetIdiom.Tablet))
            {
                MeetingsPageTablet meetingsPageTablet = new MeetingsPageTablet(meeting);
                meetingsPageTablet.LeaveMeeting += () => {
                    DependencyService.Get<IOpenTokService>().Disconnect();
                    server.Disconnect();
                    currentMeetingId = null;
                    buildLoginPage();
                };
                MainPage = new NavigationPage(meetingsPageTablet)
                {
                    BarBackgroundColor = ThemeHelper.Theme.PrimaryColor,
                    BarTextColor = Color.White
                };
            }
        }

        /// <summary>
        /// The disconnects run on the caller's thread, while the login page is queued to the main
        /// thread and appears after this method returns.
        /// </summary>
        public void LeaveMeetingFromJoinPage()
        {
            DependencyService.Get<IOpenTokService>().Disconnect();
            server.Disconnect();
            currentMeetingId = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                buildLoginPage();
            });
        }

        protected override void OnStart()
        {
            AnalyticsHelper.JustLog("AppStarting", null);
        }

        /// <summary>
        /// The connection state is logged before other subscribers are told the app is pausing, so
        /// the logged value reflects the state before they react.
        /// </summary>
        protected override void OnSleep()
        {
            AnalyticsHelper.JustLog("AppSleeping", new System.Collections.Generic.Dictionary<string, string>() {
                { "SocketServerConnected", server.IsConnected().ToString() }
            });
            MessagingCenter.Send(this, Messages.AppPausing);
        }

        protected override void OnResume()
        {
            AnalyticsHelper.JustLog("AppResuming", new System.Collections.Generic.Dictionary<string, string>() {
                { "SocketServerConnected", server.IsConnected().ToString() }
            });
            MessagingCenter.Send(this, Messages.AppResuming);
        }

        #region Alert/Notification
        /// <summary>
        /// Alert and Message can be awaited until the dialog closes, but Notification and Error
        /// start the dialog and return at once.
        /// </summary>
        public static async Task Alert(string message)
        {
            await ((LiveMeetingsApp)Current).MainPage.DisplayAlert(AppResources.Alert, message, AppResources.Ok);
        }

        public static void Notification(string message)
        {
            ((LiveMeetingsApp)Current).MainPage.DisplayAlert(AppResources.Notification, message, AppResources.Ok);
        }

        public static void Error(string message)
        {
            ((LiveMeetingsApp)Current).MainPage.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        public static async Task Message(string message)
        {
            await ((LiveMeetingsApp)Current).MainPage.DisplayAlert("", message, AppResources.Ok);
        }

        /// <summary>
        /// The toast helpers are async void, so callers cannot await them or catch their
        /// exceptions; each shows for three seconds.
        /// </summary>
        public static async void ToastInfo(string title, string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Info, title, message, TimeSpan.FromSeconds(3), null, true);
        }

        public static async void ToastWarning(string title, string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Warning, title, message, TimeSpan.FromSeconds(3), null, true);
        }

        public static async void ToastError(string title, string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Error, title, message, TimeSpan.FromSeconds(3), null, true);
        }

        public static async void ToastSuccess(string title, string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success, title, message, TimeSpan.FromSeconds(3), null, true);
        }

        /// <summary>
        /// The connection toasts pass an empty title and use the dedicated disconnect and reconnect
        /// notification types.
        /// </summary>
        private async void ToastDisconnected(string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Disconnected, "", message, TimeSpan.FromSeconds(3), null, true);
        }

        private async void ToastReconnectFailed(string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.ReconnectFailed, "", message, TimeSpan.FromSeconds(3), null, true);
        }

        private async void ToastReconnectSuccess(string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.ReconnectSuccess, "", message, TimeSpan.FromSeconds(3), null, true);
        }
        #endregion

        /// <summary>
        /// The in-memory member and token are cleared first, then the stored auth token is removed
        /// from secure storage, then the socket server is disconnected. The timeout flag is passed
        /// through to the login page.
        /// </summary>
        public void Logout(bool timeout = false)
        {
            Member = null;
            Token = null;
            SecureStorage.Remove(PreferenceKeys.AuthTokenKey);
            SocketServer.Disconnect();

            AnalyticsHelper.JustLog("LogoutComplete", null);

            buildLoginPage(timeout);
        }

        /// <summary>
        /// Passed to LoginPage as its callback; if Member is still null when called, nothing
        /// changes and the login page stays.
        /// </summary>
        private void Login()
        {
            if (Member != null)
            {
                MainPage = new MainPage(StartPage.MyMeetings);
            }
        }

        /// <summary>
        /// Each call builds a new login page inside a fresh NavigationPage, replacing whatever page
        /// stack was shown before.
        /// </summary>
        private void buildLoginPage(bool timeout = false)
        {
            MainPage = new NavigationPage(new LoginPage(Login, timeout))
            {
                BarBackgroundColor = ThemeHelper.Theme.PrimaryColor,
                BarTextColor = Color.White
            };
        }
    }
}
