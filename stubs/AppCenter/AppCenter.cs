// Stand-in for Microsoft.AppCenter (not served): the analytics service records what the app sends
// and prints it when LIVEMEETINGS_ANALYTICS_PRINT is set.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static string UserId { get; private set; }

        /// <summary>
        /// In this stub the services passed in are ignored and only the secret is kept, whereas App
        /// Center starts each service it is given.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) => AppSecret = appSecret;

        public static void SetUserId(string userId) => UserId = userId;

        internal static void Record(string line)
        {
            lock (Recorded)
            {
                Recorded.Add(line);
            }
            if (Environment.GetEnvironmentVariable("LIVEMEETINGS_ANALYTICS_PRINT") != null)
            {
                Console.WriteLine("ANALYTICS: " + line);
            }
        }

        public static readonly List<string> Recorded = new List<string>();
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Record(name + (properties == null ? "" : " " + string.Join(", ", properties)));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Record("error " + exception?.GetType().Name + ": " + exception?.Message);
    }
}
