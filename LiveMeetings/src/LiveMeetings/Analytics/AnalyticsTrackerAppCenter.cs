/*
 * Forwards analytics calls to Microsoft App Center: Identify sets the App Center user id, Track
 * and SetScreenName send events through Analytics.TrackEvent, Report sends a handled error through
 * Crashes.TrackError, and JustLog reaches only the debug delegate. The optional Logger delegate is
 * the only shared state. When it is set, a call first echoes its name or identifier and each
 * key:value pair of any dictionary it was given. When it is null, the App Center calls still run.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;

using System;
using System.Collections.Generic;

namespace LiveMeetings.Analytics
{
    internal class AnalyticsTrackerAppCenter : IAnalyticsTracker
    {
        public Action<String> Logger { get; set; }

        public void Identify(string email, Dictionary<string, string> values = null)
        {
            // The loop runs at most once and acts as an "if" for the debug log; the user id
            // reaches App Center whether or not a logger is attached.
            while (Logger != null)
            {
                Logger("Identify");

                logDictionary(values);
                break;
            }

            AppCenter.SetUserId(email);
        }

        public void Report(string identifier, Exception e, Dictionary<string, string> values = null)
        {
            while (Logger != null)
            {
                Logger(identifier);
                Logger("ExceptionMessage" + e.Message);
                Logger("StackTrace" + e.StackTrace);

                logDictionary(values);
                break;
            }

            Crashes.TrackError(e, values);
        }
        
        public void SetScreenName(string screen, string screenClass)
        {
            Logger?.Invoke("screen: " + screen + "-" + screenClass);
            // Only the screen name goes to App Center; screenClass reaches the logger alone.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Screen", new Dictionary<string, string>() { { "Name", screen } });
        }

        public void SetUserId(string userId)
        {
            // Writes to the logger only; the App Center user id is set in Identify.
            Logger?.Invoke("UserId: " + userId);
        }

        public void Track(string identifier, Dictionary<string, string> values = null)
        {
            while (Logger != null)
            {
                Logger(identifier);
                logDictionary(values);

                break;
            }

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(identifier, values);
        }

        public void JustLog(string identifier, Dictionary<string, string> values = null)
        {
            while (Logger != null)
            {
                Logger(identifier);
                logDictionary(values);

                break;
            }
        }
        
        /// <summary>
        /// Skips a null dictionary, so callers may leave values out.
        /// </summary>
        private void logDictionary(Dictionary<string, string> values)
        {
            if (values != null)
            {
                foreach (var value in values)
                {
                    Logger?.Invoke(value.Key + ":" + value.Value);
                }
            }
        }
    }
}
