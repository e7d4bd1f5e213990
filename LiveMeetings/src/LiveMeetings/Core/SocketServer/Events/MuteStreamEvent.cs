/*
 * Builds a mute toggle in which one participant is both the sender and the subject.
 * AppendToJObject writes that participant under "user" and again inside data, next to
 * newMuteState.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Core.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class MuteStreamEvent : UserEvent
    {
        [JsonProperty("data")] public MuteStreamData Data { get; set; }

        public MuteStreamEvent(string token, MeetingParticipant participant, bool newMuteState)
        {
            Token = token;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleMute;
            User = participant;
            Data = new MuteStreamData
            {
                MuteState = newMuteState,
                Participant = participant
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class MuteStreamData
    {
        [JsonProperty("newMuteState")]
        public bool MuteState { get; set; }

        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        /// <summary>
        /// Example: muting gives {"newMuteState":true,"participant":{...}}, with the participant
        /// object taken from its own ToJObject. Reading "data" from JSON fills the same two
        /// properties.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject
            {
                {"newMuteState", MuteState},
                {"participant", Participant.ToJObject()}
            };
        }
    }
}
