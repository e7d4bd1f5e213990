/*
 * Requests a meeting's chat history. The outgoing event carries only the user, and the reply's
 * data.messages list is read into Data.History. AppendToJObject adds nothing of its own, so Data
 * is never written out this way.
 */
using System.Collections.Generic;
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class GetChatMessagesEvent : UserEvent
    {
        [JsonProperty("data")] 
        public GetChatMessagesData Data;
        
        public GetChatMessagesEvent(string meetingHash, MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ChatGetMessages;
            User = user;
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
        }
    }
    
    public class GetChatMessagesData
    {
        [JsonProperty("messages")]
        public List<ChatMessage> History { get; set; }
    }
}
