/*
 * Represents an enabled-state message that derives directly from AbstractSocketMessage, so it has
 * no user. Its constructor only fills device details. Incoming JSON fills State with the enabled
 * flag, the current meeting state and the batch-mode flag, but AppendToJObject writes only
 * data.newEnabledState.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Com.BribeRa.Mobile.SocketServer;
    using Xamarin.Forms;

    public class EnabledStateEvent : AbstractSocketMessage
    {
        [JsonProperty("data")]
        public State Data { get; set; }

        /// <summary>
        /// Idiom and RuntimePlatform are lower-cased, giving values such as "phone" and "android".
        /// Token and EventType stay unset here.
        /// </summary>
        public EnabledStateEvent()
        {
            DeviceDetails = new DeviceDetails
            {
                Application = LiveMeetingsApp.ApplicationName,
                Version = LiveMeetingsApp.Version,
                Type = Device.Idiom.ToString().ToLower(),
                Os = Device.RuntimePlatform.ToString().ToLower(),
            };
        }

        /// <summary>
        /// No user key is added, unlike in the UserEvent subclasses. Data must be set before this
        /// runs.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            obj.Add("data", Data.ToJObject());
        }
    }

    public class State
    {
        [JsonProperty("newEnabledState")]
        public bool Enabled { get; set; }

        [JsonProperty("currentMeetingState")]
        public Core.Models.MeetingData CurrentMeetingState { get; set; }

        [JsonProperty("shouldUseBatchMode")]
        public bool ChatBatchMode { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"newEnabledState", Enabled}
            };
        }
    }
}
