using System;
using System.IO;
using System.Linq;
using Android.Content;
using Com.BribeRa.LiveMeetings.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LiveMeetings.Tests
{
    /// <summary>
    /// Tests are async Task methods: a void test would wait for every async void the app started,
    /// some of which go on after the test ends, on a main thread nobody runs any more.
    /// Starts the app as Android would, on a device of its own (a fresh data folder), against the
    /// stub server that LIVEMEETINGS_API names.
    /// </summary>
    public static class Device
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        static Device()
        {
            // The socket client library blocks a pool thread for each request it makes, a long
            // poll included, so a process that opens many connections needs more threads at once
            // than the pool starts with.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            if (Environment.GetEnvironmentVariable("LIVEMEETINGS_API") == null)
            {
                Environment.SetEnvironmentVariable("LIVEMEETINGS_API", "http://127.0.0.1:3417");
                Environment.SetEnvironmentVariable("LIVEMEETINGS_SOCKET", "http://127.0.0.1");
                Environment.SetEnvironmentVariable("LIVEMEETINGS_SOCKET_PORT", "3417");
            }
        }

        public static string Api => Environment.GetEnvironmentVariable("LIVEMEETINGS_API");

        /// <summary>
        /// sameDevice keeps the data of the last start, as a second launch on one phone would.
        /// </summary>
        public static MainActivity Start(string link = null, bool sameDevice = false)
        {
            // The app that ran before ends as its process would: its socket is closed before the
            // next app starts, and what it left for the main thread is dropped.
            if (Application.Current is Com.BribeRa.LiveMeetings.Core.LiveMeetingsApp)
            {
                Com.BribeRa.LiveMeetings.Core.LiveMeetingsApp.SocketServer.Disconnect();
            }
            Host.EndProcess();
            if (!sameDevice)
            {
                Environment.SetEnvironmentVariable("LIVEMEETINGS_DATA_DIR", Path.Combine(Path.GetTempPath(), "lm-test-" + Guid.NewGuid().ToString("N")));
            }
            Host.AnswerAlert = alert => alert.Cancel == null;
            Host.AnswerActionSheet = sheet => sheet.Cancel;
            var activity = new MainActivity { Intent = new Intent(link) };
            activity.PerformCreate(null);
            return activity;
        }

        /// <summary>
        /// Runs the main thread until the page on screen is a T, and returns it.
        /// </summary>
        public static T WaitFor<T>() where T : Page
        {
            Xunit.Assert.True(Host.RunUntil(() => Host.VisiblePage is T, Wait), $"{typeof(T).Name} not shown; shown: {Host.VisiblePage?.GetType().Name}");
            return (T)Host.VisiblePage;
        }

        /// <summary>
        /// Socket events change the app's lists on the socket's thread, so a look at one may meet
        /// it half changed: that look counts as not yet.
        /// </summary>
        public static void Until(Func<bool> done, string what)
        {
            Xunit.Assert.True(Host.RunUntil(() =>
            {
                try { return done(); }
                catch (InvalidOperationException) { return false; }
            }, Wait), what);
        }

        /// <summary>
        /// The first element under root, in the page's tree, that is a T and matches.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            if (root is T found && (match == null || match(found)))
            {
                return found;
            }
            return ((IElementController)root).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(child => child != null);
        }

        public static void Activate(MenuItem item) => ((IMenuItemController)item).Activate();

        /// <summary>
        /// Taps the navigation menu's row at index: My Meetings, Settings, Logout.
        /// </summary>
        public static void Menu(int index) =>
            ((Com.BribeRa.LiveMeetings.Core.Pages.MainPage)Application.Current.MainPage).Flyout.FindByName<ListView>("MenuListView").NotifyRowTapped(index, null);

        /// <summary>
        /// A part of a page that it builds in code and keeps in a field of its own.
        /// </summary>
        public static T Field<T>(object page, string name) =>
            (T)page.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);

        public static void Click(Button button) => ((IButtonController)button).SendClicked();

        public static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        /// <summary>
        /// Logs in as the good account of the data file and waits for My Meetings.
        /// </summary>
        public static Com.BribeRa.LiveMeetings.Core.Pages.MyMeetingsPage LogIn(bool keepLoggedIn = false)
        {
            var login = WaitFor<Com.BribeRa.LiveMeetings.Core.Pages.LoginPage>();
            login.FindByName<CheckBox>("CheckboxKeepLoggedin").IsChecked = keepLoggedIn;
            login.FindByName<Entry>("MemberId").Text = "100123";
            login.FindByName<Entry>("Password").Text = "secret";
            Click(login.FindByName<Button>("LoginBtn"));
            return WaitFor<Com.BribeRa.LiveMeetings.Core.Pages.MyMeetingsPage>();
        }

        public static int LineCount => Host.Lines.Count;

        public static bool Printed(string text, int since = 0) => Host.Lines.Skip(since).Any(line => line.Contains(text));
    }
}
