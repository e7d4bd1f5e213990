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
    /// Starts the app as Android would, on a device of its own (a fresh data folder), against the
    /// stub server that LIVEMEETINGS_API names.
    /// </summary>
    public static class Device
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        static Device()
        {
            if (Environment.GetEnvironmentVariable("LIVEMEETINGS_API") == null)
            {
                Environment.SetEnvironmentVariable("LIVEMEETINGS_API", "http://127.0.0.1:3417");
                Environment.SetEnvironmentVariable("LIVEMEETINGS_SOCKET", "http://127.0.0.1");
                Environment.SetEnvironmentVariable("LIVEMEETINGS_SOCKET_PORT", "3417");
            }
        }

        public static MainActivity Start(string link = null)
        {
            Environment.SetEnvironmentVariable("LIVEMEETINGS_DATA_DIR", Path.Combine(Path.GetTempPath(), "lm-test-" + Guid.NewGuid().ToString("N")));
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

        public static void Until(Func<bool> done, string what)
        {
            Xunit.Assert.True(Host.RunUntil(done, Wait), what);
        }

        public static int LineCount => Host.Lines.Count;

        public static bool Printed(string text, int since = 0) => Host.Lines.Skip(since).Any(line => line.Contains(text));
    }
}
