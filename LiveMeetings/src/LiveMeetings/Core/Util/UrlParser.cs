using System;

namespace Com.BribeRa.LiveMeetings.Core.Util
{
    public static class UrlParser
    {
        public const string TfLiveMeetingsUrlFragment = "tflivemeetings://";
        public const string HostFragment = ".example/";
        public const string LoginUrlFragment = "/login/";
        public const string AndroidFragment = "example/";

        /// <summary>
        /// Returns everything after the first matching marker, checked in the order below, or the
        /// whole url when it has none. A null url gives an empty string.
        /// </summary>
        public static string ParseUrl(string url)
        {
            string meetingCode = "";
            if (url != null)
            {
                if (url.Contains(TfLiveMeetingsUrlFragment) && url.Contains(HostFragment))
                {
                    meetingCode = url.Substring(url.IndexOf(HostFragment) + HostFragment.Length);
                }
                else if (url.Contains(TfLiveMeetingsUrlFragment))
                {
                    meetingCode = url.Substring(url.IndexOf(TfLiveMeetingsUrlFragment) + TfLiveMeetingsUrlFragment.Length);
                }
                else if (url.Contains(LoginUrlFragment))
                {
                    meetingCode = url.Substring(url.IndexOf(LoginUrlFragment) + LoginUrlFragment.Length);
                }
                else if (url.Contains(AndroidFragment))
                {
                    meetingCode = url.Substring(url.IndexOf(AndroidFragment) + AndroidFragment.Length);
                }
                else
                {
                    // Without any marker the url is taken as the meeting code itself.
                    meetingCode = url;
                }
            }
            return meetingCode;
        }
    }
}
