/*
 * Keys for stored login state, auth token, login email and meeting name.
 */
namespace LiveMeetings.Constants
{
    public static class PreferenceKeys
    {
        /// <summary>
        /// Being const, these values are copied into every assembly that references them.
        /// </summary>
        public const string IsLoggedInKey = "isloggedinkey_key";
        public const string KeepLoggedInKey = "keeplogedIn_key";
        public const string JoinMeetingNameKey = "joinMeetingName_key";
        public const string AuthTokenKey = "AuthToken_key";
        public const string LoginEmailKey = "LoginEmail_key";
    }
}
