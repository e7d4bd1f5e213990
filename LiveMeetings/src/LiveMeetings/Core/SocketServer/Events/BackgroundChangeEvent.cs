/*
 * Builds an outgoing background-change event for a meeting. The constructor fills the routing
 * fields and the sending participant, and AppendToJObject writes only the inherited user because
 * no data payload is attached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class BackgroundChangeEvent : UserEvent
    {
        public BackgroundChangeEvent(string meetingHash, Core.Models.MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.BackgroundChangeEvent;
            User = user;
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
        }
    }
}
