/*
 * Asks the server to validate a meeting owner. The constructor sets the routing fields, wraps the
 * owner token as user.inviteHash and fills device details as UserEvent does. AppendToJObject
 * writes only that user, and a reply's data.ssid is read into Data.JoinToken.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Com.BribeRa.Mobile.SocketServer;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xamarin.Forms;

    public class ValidateOwnerEvent : AbstractSocketMessage
    {
        [JsonProperty("user")]
        public ValidateOwnerUser User { get; set; }

        [JsonProperty("data")]
        public ValidateOwnerData Data { get; set; }

        /// <summary>
        /// Derives from AbstractSocketMessage rather than UserEvent, so the user here holds only a
        /// token, not a MeetingParticipant, and the device details are set in this constructor.
        /// Token carries the meeting hash, while User.Token carries the owner token.
        /// </summary>
        public ValidateOwnerEvent(string meetingHash, string ownerToken)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ValidateOwner;
            User = new ValidateOwnerUser
            {
                Token = ownerToken
            };
            DeviceDetails = new DeviceDetails
            {
                Application = LiveMeetingsApp.ApplicationName,
                Version = LiveMeetingsApp.Version,
                Type = Device.Idiom.ToString().ToLower(),
                Os = Device.RuntimePlatform.ToLower()
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            obj.Add("user", User.ToJObject());
        }
    }

    public class ValidateOwnerUser
    {
        [JsonProperty("inviteHash")]
        public string Token
        {
            get;
            set;
        }

        public JObject ToJObject()
        {
            return new JObject
            {
                { "inviteHash", Token }
            };
        }
    }

    public class ValidateOwnerData
    {
        [JsonProperty("ssid")]
        public string JoinToken
        {
            get;
            set;
        }
    }
}
