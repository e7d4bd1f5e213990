/*
 * Builds stream-loaded messages in the same shape as the media-access one. The constructor stores
 * the user as the sender, and also inside StreamData next to the loaded flag. AppendToJObject adds
 * that payload under "data" after the base fields.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    /// <summary>
    /// Reports whether the user's stream has finished loading.
    /// </summary>
    public class ToggleStreamEvent : UserEvent
    {
        [JsonProperty("data")]
        public StreamData Data { get; set; }

        /// <summary>
        /// Used for incoming messages. Data stays null until JSON fills it, and AppendToJObject
        /// throws before then.
        /// </summary>
        public ToggleStreamEvent()
        {
        }

        public ToggleStreamEvent(string token, MeetingParticipant user, bool streamLoaded)
        {
            Token = token;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleStreamLoaded;
            User = user;
            Data = new StreamData()
            {
                StreamLoadedState = streamLoaded,
                Participant = user
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    /// <summary>
    /// The participant is written in full next to the state flag.
    /// </summary>
    public class StreamData
    {
        [JsonProperty("newStreamLoadedState")]
        public bool StreamLoadedState { get; set; }

        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        public JObject ToJObject()
        {
            // For example, a loaded stream gives
            // {"newStreamLoadedState":true,"participant":{...}}; a null Participant throws here.
            return new JObject
            {
                {"newStreamLoadedState", StreamLoadedState},
                {"participant", Participant.ToJObject()}
            };
        }
    }
}
