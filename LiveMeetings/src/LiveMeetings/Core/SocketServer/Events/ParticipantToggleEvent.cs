/*
 * Builds an event that turns participant access on or off. It reuses ChatState for its payload, so
 * the wire form is the user followed by data {"newEnabledState": state}.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ParticipantToggleEvent : UserEvent
    {
        [JsonProperty("data")]

        public ChatState Data { get; set; }

        public ParticipantToggleEvent(string meetingHash, Core.Models.MeetingParticipant user, bool newState)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleParticipantAccess;
            User = user;
            Data = new ChatState { Enabled = newState };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    /// <summary>
    /// Has the same shape as ChatState: ToJObject writes only newEnabledState.
    /// </summary>
    public class ParticipantToggleEventState
    {
        [JsonProperty("newEnabledState")]
        public bool Enabled { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"newEnabledState", Enabled}
            };
        }
    }
}
