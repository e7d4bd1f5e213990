/*
 * Central list of server addresses and request field names, covering REST endpoints, the socket
 * server, LiveSwitch settings and the meeting web link. Endpoint strings are composite format
 * templates whose {0}, {1} and {2} slots a caller fills with string.Format. The Param and
 * Parameter constants are the field names sent with those requests. Static readonly values are
 * computed once, when the type is first used, so environment variables set later are not seen.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core
{
    public static class WebServices
    {
        public const string Prod = "https://api.meetings-cloud.example";
        public const string Cert = "https://api.meetings-cert.example";

        private const string LiveSwitchApplicationIdProd = "YOUR_LIVESWITCH_APPLICATION_ID_PROD";
        private const string LiveSwitchGatewayUrlProd = "https://cloud.liveswitch.io/";
        private const string LiveSwitchApplicationIdCert = "YOUR_LIVESWITCH_APPLICATION_ID_CERT";
        private const string LiveSwitchGatewayUrlCert = "https://cloud.liveswitch.io/";

        private const string SocketServerCert = "wss://cert-socket-v2.meetings-cloud.example";
        private const string SocketServerProd = "wss://socket-v2.meetings-cloud.example";
        /// <summary>
        /// Defaults to 443. A value that int.Parse cannot read makes the type initializer throw,
        /// which fails every later use of WebServices.
        /// </summary>
        public static readonly int SocketServerPort = int.Parse(Environment.GetEnvironmentVariable("LIVEMEETINGS_SOCKET_PORT") ?? "443");

        /// <summary>
        /// Format template: with stream name abc, string.Format gives abc-desktop.
        /// </summary>
        public const string DesktopStream = "{0}-desktop";

        /// <summary>
        /// Changing these aliases switches every endpoint to another environment, because the URLs
        /// below are built from them. LIVEMEETINGS_API, when set, replaces the host of every
        /// address the app calls, and LIVEMEETINGS_SOCKET and LIVEMEETINGS_SOCKET_PORT the socket
        /// server, so the app can be pointed at a server on this machine.
        /// </summary>
        public static readonly string Host = ApiHost(Prod);
        public static readonly string SocketServer = Environment.GetEnvironmentVariable("LIVEMEETINGS_SOCKET") ?? SocketServerProd;
        public const string MeetingUrl = "https://meetings.meetings-portal.example/en/login/{0}";
        /// <summary>
        /// These are constants, fixed at build time, and no environment variable overrides them.
        /// </summary>
        public const string LiveSwitchApplicationId = LiveSwitchApplicationIdProd;
        public const string LiveSwitchGatewayUrl = LiveSwitchGatewayUrlProd;

        public const string UpgradeAppErrorCode = "INVALID_DEVICE_DETAILS";

        /// <summary>
        /// Static fields initialize in source order, so Host must stay above every URL built from
        /// it. If it were moved below, Host would still be null here and the URL would be the bare
        /// path, /auth-token.
        /// </summary>
        public static readonly string PostLogin = Host + "/auth-token";
        public const string PostLoginAccountNumberParam = "accountNumber";
        public const string PostLoginPasswordParam = "password";
        public const string PostLoginTimeoutParam = "timeout";

        /// <summary>
        /// With LIVEMEETINGS_API unset, string.Format(GetUserViaAuthToken, token) yields the Prod
        /// host, then /auth-token/, then the token.
        /// </summary>
        public static readonly string GetUserViaAuthToken = Host + "/auth-token/{0}";

        /// <summary>
        /// Built on its own default host instead of Host, but it still goes through ApiHost.
        /// </summary>
        public static readonly string ResetPassword = ApiHost("https://ssl.meetings-portal.example") + "/secure/app/login/_pwd.asp";
        public const string ResetPasswordParameter = "uid";

        public static readonly string MeetingLookup = Host + "/meetings/{0}";

        public static readonly string SendMeetingInvites = Host + "/users/{0}/meetings/{1}/invite";
        public const string SendMeetingInvitesNameParameter = "name";
        public const string SendMeetingInvitesEmailParameter = "email_address";
        public const string SendMeetingInvitesRecipientsParameter = "recipients";
        public const string SendMeetingInvitesBodyParameter = "body";
        public const string SendMeetingInvitesSubjectParameter = "subject";

        /// <summary>
        /// {0} fills the path segment after /users/, and {1} and {2} fill the filters[startDate]
        /// and filters[endDate] query values; nothing here escapes them.
        /// </summary>
        public static readonly string AllMeetings = Host + "/users/{0}/meetings?filters[startDate]={1}&filters[endDate]={2}";
        public static readonly string AllRecurringMeetings = Host + "/users/{0}/meeting-recurrences?filters[startDate]={1}&filters[endDate]={2}";

        public static readonly string MeetingCreate = Host + "/users/{0}/meetings";
        public const string MeetingCreateNameParameter = "name";
        public const string MeetingCreateDescriptionParameter = "description";
        public const string MeetingCreateStartDateParameter = "startDate";
        public const string MeetingCreateUtcOffsetParameter = "utcOffset";
        public const string MeetingCreatePrivateParameter = "isPrivate";
        public const string MeetingCreateRecurringParameter = "isRecurring";
        public const string MeetingCreateRecurrenceIdParameter = "meetingRecurrenceId";

        public static readonly string MeetingRecurrenceCreate = Host + "/users/{0}/meeting-recurrences";
        public const string MeetingRecurrenceCreateEndDateParameter = "recurrenceEndDate";
        public const string MeetingRecurrenceCreateFrequencyParameter = "recurrenceFrequency";

        /// <summary>
        /// MeetingUpdate and MeetingDelete are the same address template.
        /// </summary>
        public static readonly string MeetingUpdate = Host + "/users/{0}/meetings/{1}";
        public const string MeetingUpdateNameParameter = "name";
        public const string MeetingUpdateDescriptionParameter = "description";
        public const string MeetingUpdateStartDateParameter = "startDate";

        public static readonly string MeetingDelete = Host + "/users/{0}/meetings/{1}";
        public static readonly string MeetingRecurrenceDelete = Host + "/users/{0}/meeting-recurrences/{1}";

        public static readonly string CreateUser = Host + "/meetings/{0}/attendees";
        public const string CreateUserNameParameter = "name";
        public const string CreateUserStateParameter = "state";
        public const string CreateUserJoinTimeParameter = "joinTime";

        public static readonly string LaunchMeetingToken = Host + "/user/{0}/meetings/{1}/owner";

        public static readonly string MeetingPresentations = Host + "/meetings/{0}/presentations";
        public static readonly string MeetingPresentation = Host + "/meetings/{0}/presentations/{1}";

        public static readonly string GetAttendee = Host + "/meeting/{0}/attendee/{1}";

        public static readonly string PostOpenTokToken = Host + "/meetings/{0}/opentok/token";
        public static readonly string PostLiveSwitchRegisterToken = Host + "/meetings/{0}/liveswitch/token/register";
        public static readonly string PostLiveSwitchJoinToken = Host + "/meetings/{0}/liveswitch/token/join";

        public static readonly string PostFile = Host + "/user/{0}/meetings/{1}/files";

        /// <summary>
        /// Returns LIVEMEETINGS_API whenever it is set and ignores the host passed in; only a
        /// missing variable falls back to that host.
        /// </summary>
        private static string ApiHost(string host)
        {
            return Environment.GetEnvironmentVariable("LIVEMEETINGS_API") ?? host;
        }
    }
}
