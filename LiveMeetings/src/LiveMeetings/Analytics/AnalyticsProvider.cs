using System;

namespace LiveMeetings.Analytics
{
    /// <summary>
    /// Use this class to setup an Analytics System
    /// </summary>
    public class AnalyticsProvider
    {
        /// <summary>
        /// Initializes an analytics system
        /// </summary>
        /// <param name="debugLogger">A delegate that shows some debuggable output.</param>
        /// <returns>The tracker used to communicate with services.</returns>
        public static IAnalyticsTracker InitializeAnalytics(Action<string> debugLogger = null)
        {
            var analyticsSystem = new AnalyticsTrackerAppCenter();
            analyticsSystem.Logger = debugLogger;

            AnalyticsHelper.Tracker = analyticsSystem;

            return analyticsSystem;
        }
    }
}
