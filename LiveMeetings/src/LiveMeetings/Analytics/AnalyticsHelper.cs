using System;
using System.Collections.Generic;

namespace LiveMeetings.Analytics
{
    /// <summary>
    /// A very simple wrapper for <see cref="IAnalyticsTracker"/>.
    /// </summary>
    public class AnalyticsHelper
    {
        /// <summary>
        /// Gets or sets the tracker implementation used to provide Analytics.
        /// </summary>
        public static IAnalyticsTracker Tracker { get; set; }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void Identify(string userId, Dictionary<string, string> values = null)
        {
            // Every call does nothing while no tracker is set, so analytics calls made before
            // initialization are dropped without error.
            Tracker?.Identify(userId, values);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void Track(string identifier, Dictionary<string, string> values = null)
        {
            Tracker?.Track(identifier, values);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void Report(string identifier, Exception e, Dictionary<string, string> values = null)
        {
            Tracker?.Report(identifier, e, values);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void JustLog(string identifier, Dictionary<string, string> values = null)
        {
            Tracker?.JustLog(identifier, values);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void SetUserId(string userId)
        {
            Tracker?.SetUserId(userId);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static void SetScreenName(string screen, string screenClass)
        {
            Tracker?.SetScreenName(screen, screenClass);
        }

        /// <inheritdoc cref="IAnalyticsTracker"/>
        public static bool LoggerAvailable()
        {
            return Tracker?.Logger != null;
        }
    }
}
