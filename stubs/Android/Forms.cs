// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs Xamarin.Forms' platform services
// (one main thread with its own loop, timers, sizes) and the device services; FormsAppCompatActivity
// shows the application's pages, and prints each page shown, each alert, action sheet and toast.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// What the device shows, and the device's main thread. Alerts and action sheets are answered
    /// by AnswerAlert and AnswerActionSheet, which a caller may replace.
    /// </summary>
    public static class Host
    {
        private static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly List<string> lines = new List<string>();
        private static Thread mainThread;

        public static Func<AlertArguments, bool> AnswerAlert = alert => alert.Cancel == null;
        public static Func<ActionSheetArguments, string> AnswerActionSheet = sheet => sheet.Cancel;

        /// <summary>
        /// The screen in device-independent units; Rotate swaps the sides.
        /// </summary>
        public static Size Screen { get; set; }

        public static Page VisiblePage { get; internal set; }

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static IReadOnlyList<string> Lines
        {
            get { lock (lines) return lines.ToList(); }
        }

        public static void Write(string line)
        {
            lock (lines) lines.Add(line);
            Console.WriteLine(line);
        }

        internal static void TakeMainThread()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Ends the app's process, as a new device or a relaunch after the app was killed does:
        /// the work it left for its main thread, its timers and its awaits are dropped.
        /// </summary>
        public static void EndProcess() => queue = new BlockingCollection<Action>();

        /// <summary>
        /// Posts to the main thread of the process that asked for it, and not to a later one.
        /// </summary>
        internal static Action<Action> PosterOfThisProcess()
        {
            var own = queue;
            return own.Add;
        }

        /// <summary>
        /// Runs the main thread's work until done is true or the time is up; false on time-out.
        /// Call it from the thread that started the activity.
        /// </summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var end = timeout < DateTime.MaxValue - DateTime.UtcNow ? DateTime.UtcNow + timeout : DateTime.MaxValue;
            while (!done())
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                if (queue.TryTake(out var action, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                {
                    action();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the main thread's work for the given time.
        /// </summary>
        public static void Run(TimeSpan time) => RunUntil(() => false, time);

        /// <summary>
        /// Turns the device: width and height swap and the page is laid out again.
        /// </summary>
        public static void Rotate()
        {
            Screen = new Size(Screen.Height, Screen.Width);
            FormsPlatform.LayOut(VisiblePage);
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Action<Action> post = PosterOfThisProcess();

            public override void Post(SendOrPostCallback d, object state) => post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Shows the application's page: the top modal page, or inside the main page the page on top of
    /// its navigation stack or its flyout's detail, which gets the screen and its Appearing event.
    /// </summary>
    internal class FormsPlatform
    {
        private readonly Application application;
        private readonly HashSet<Page> watched = new HashSet<Page>();

        public FormsPlatform(Application application)
        {
            this.application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Refresh();
                }
            };
            application.ModalPushed += (sender, e) => Refresh();
            application.ModalPopped += (sender, e) => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            if (Application.Current != application)
            {
                return;
            }
            Page page = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            while (page != null)
            {
                Watch(page);
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is FlyoutPage flyout)
                {
                    page = flyout.Detail;
                }
                else
                {
                    break;
                }
            }
            if (page == Host.VisiblePage)
            {
                return;
            }
            Host.VisiblePage?.SendDisappearing();
            Host.VisiblePage = page;
            if (page != null)
            {
                LayOut(page);
                Forms.RaiseViewInitialized(page);
                Host.Write("PAGE: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                page.SendAppearing();
            }
        }

        private void Watch(Page page)
        {
            if (!watched.Add(page))
            {
                return;
            }
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Refresh();
                navigation.Popped += (sender, e) => Refresh();
                navigation.PoppedToRoot += (sender, e) => Refresh();
            }
            page.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(FlyoutPage.Detail))
                {
                    Refresh();
                }
            };
        }

        internal static void LayOut(Page page)
        {
            page?.Layout(new Rectangle(0, 0, Host.Screen.Width, Host.Screen.Height));
        }
    }

    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Host.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        public void OpenUriAction(Uri uri) => Host.Write("OPEN: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var post = Host.PosterOfThisProcess();
            timer = new Timer(_ => post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => Host.Write("QUIT");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            return new SizeRequest(new Size(Math.Min(widthConstraint, 8 * Math.Max(text.Length, 4)), 20));
        }

        private sealed class TimerTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Host.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// The application's own files (Xamarin.Forms caches images there), in a temporary folder.
    /// </summary>
    internal class IsolatedStorage : IIsolatedStorageFile
    {
        private static readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lm-app-files")).FullName;

        private static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => Host.Screen;

        public override Size ScaledScreenSize => Host.Screen;

        public override double ScalingFactor => 1;
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Host.TakeMainThread();
        }

        /// <summary>
        /// Shows the application and starts it.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            new FormsPlatform(application);
            application.SendStart();
        }
    }
}

namespace Xamarin.Forms
{
    using Xamarin.Forms.Platform.Android;

    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; set; }

        public global::Android.Views.View NativeView { get; set; }
    }

    public static class Forms
    {
        public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

        public static bool IsInitialized { get; private set; }

        private static readonly object dialogs = new object();

        /// <summary>
        /// The idiom is LIVEMEETINGS_IDIOM (Phone or Tablet, Phone by default); the screen is
        /// LIVEMEETINGS_SCREEN as WIDTHxHEIGHT, by default that of a phone or tablet held upright.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            var tablet = string.Equals(Environment.GetEnvironmentVariable("LIVEMEETINGS_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase);
            var screen = (Environment.GetEnvironmentVariable("LIVEMEETINGS_SCREEN") ?? (tablet ? "800x1280" : "400x720")).Split('x');
            Host.Screen = new Size(double.Parse(screen[0]), double.Parse(screen[1]));
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Com.BribeRa.LiveMeetings.Droid.Services.DeviceServices.Register();

            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName, (page, alert) =>
                {
                    Host.Write("ALERT: " + alert.Title + " | " + alert.Message);
                    alert.SetResult(Host.AnswerAlert(alert));
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName, (page, sheet) =>
                {
                    Host.Write("ACTIONSHEET: " + sheet.Title + " | " + string.Join(", ", sheet.Buttons));
                    sheet.SetResult(Host.AnswerActionSheet(sheet));
                });
            }
            IsInitialized = true;
        }

        internal static void RaiseViewInitialized(VisualElement view) =>
            ViewInitialized?.Invoke(view, new ViewInitializedEventArgs { View = view, NativeView = new global::Android.Views.View() });
    }
}
