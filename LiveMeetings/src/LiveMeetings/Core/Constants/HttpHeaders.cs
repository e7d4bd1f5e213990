/*
 * Header names and values sent with or checked on HTTP requests, covering bearer authorization,
 * platform, application and version headers, and an unauthorized-reason pair.
 */
namespace Com.BribeRa.LiveMeetings.Core.Constants
{
    public static class HttpHeaders
    {
        public const string AuthorizationHeaderKey = "authorization";
        /// <summary>
        /// string.Format with token t gives "Bearer t".
        /// </summary>
        public const string AuthorizationHeaderValue = "Bearer {0}";
        public const string PlatformHeaderKey = "x-platform";
        public const string AppHeaderKey = "x-application";
        public const string AppVersionHeaderKey = "x-application-version";
        public const string AuthorizationTypeKey = "TF-Authorization-Type";
        public const string TimeoutUnauthorizedKey = "TF-Unauthorized-Reason";
        public const string TimeoutUnauthorizedValue = "auth-token-expired";
    }
}
