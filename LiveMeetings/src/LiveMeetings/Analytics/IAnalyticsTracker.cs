/*
 * Analytics contract covering user identification, event tracking, exception reporting and screen
 * views, most calls taking optional string key-value properties.
 */
using System;
using System.Collections.Generic;

namespace LiveMeetings.Analytics
{    
    public interface IAnalyticsTracker
    {
        Action<string> Logger { get; set; }
        /// <summary>
        /// The values dictionary defaults to null, so callers may omit extra properties.
        /// </summary>
        void Identify(string email, Dictionary<string, string> values = null);
        void Track(string identifier, Dictionary<string, string> values = null);
        void Report(string identifier, Exception e, Dictionary<string, string> values = null);
        void JustLog(string identifier, Dictionary<string, string> values = null);
        void SetScreenName(string screen, string screenClass);
        void SetUserId(string userId);
    }
}
