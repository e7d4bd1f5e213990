namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Com.BribeRa.Mobile.SocketServer;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// Proves meeting ownership with an owner token instead of sending a participant.
    /// </summary>
    public class ValidateOwnerEvent : AbstractSocketMessage
    {
        [JsonProperty("user")]
        public ValidateOwnerUser User { get; set; }

        [JsonProperty("data")]
        public ValidateOwnerData Data { get; set; }

        public ValidateOwnerEvent(string meetingHash, string ownerToken)
        {
            Token = meetingHash;
            Application = "lm";
            EventType = "meeting:validate-owner";
            User = new ValidateOwnerUser
            {
                Token = ownerToken
            };
            // Set here because this type does not derive from UserEvent.
            DeviceDetails = new DeviceDetails
            {
                Application = LiveMeetingsApp.ApplicationName,
                Version = LiveMeetingsApp.Version,
                Type = Device.Idiom.ToString().ToLower(),
                Os = Device.RuntimePlatform.ToLower()
            };
        }

        /// <summary>
        /// Only the user is written; Data is never added, even when it is set.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            obj.Add("user", User.ToJObject());
        }
    }
}
