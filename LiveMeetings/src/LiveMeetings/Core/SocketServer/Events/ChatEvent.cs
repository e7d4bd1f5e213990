/*
 * Sends and receives chat messages through one type. For an outgoing message, the constructor
 * keeps the text in Text and AppendToJObject writes it as data.text. For an incoming one,
 * data.message is read into Data through ChatWrapper. Json.NET ignores Text, so an event read from
 * JSON leaves it null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ChatEvent : UserEvent
    {
        [JsonProperty("data")] public ChatWrapper Data;
        [JsonIgnore] public string Text;

        public ChatEvent(string meetingHash, Core.Models.MeetingParticipant user, string text)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ChatSend;
            User = user;
            Text = text;
        }

        /// <summary>
        /// Calls the base first so that "user" comes before "data". Each call wraps the text in a
        /// new ChatSend.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", new ChatSend(Text).ToJObject());
        }
    }

    public class ChatWrapper
    {
        [JsonProperty("message")]
        public Core.Models.ChatMessage Message { get; set; }
    }

    public class ChatSend
    {
        public string Text { get; set; }

        public ChatSend(string text)
        {
            Text = text;
        }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"text", Text}
            };
        }
    }
}
