/*
 * Builds an event that turns chat access on or off. The constructor stores the wanted state in a
 * ChatState, and AppendToJObject writes the user followed by data {"newEnabledState": state}.
 * ChatState is read from incoming JSON under the same key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ChatToggleEvent : UserEvent
    {
        /// <summary>
        /// The attribute still applies to Data across the blank line.
        /// </summary>
        [JsonProperty("data")]

        public ChatState Data { get; set; }

        public ChatToggleEvent(string meetingHash, Core.Models.MeetingParticipant user, bool newState)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleChatAccess;
            User = user;
            Data = new ChatState { Enabled = newState };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class ChatState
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
