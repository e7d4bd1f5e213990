/*
 * Requests a meeting's current state and holds the reply. The outgoing form carries only the user.
 * The reply's data.meeting is read into Data, and GetParticipant looks a participant up by id from
 * there.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class MeetingCurrentStateEvent : UserEvent
    {
        [JsonProperty("data")]
        public MeetingWrapper Data { get; set; }

        public MeetingCurrentStateEvent()
        {

        }
        public MeetingCurrentStateEvent(string meetingHash, Core.Models.MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.MeetingCurrentState;
            User = user;
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
        }

        /// <summary>
        /// Indexes the participant history by id. Data must come from a reply that has been read,
        /// because both constructors leave it null.
        /// </summary>
        public MeetingParticipant GetParticipant(string id)
        {
            return Data.Meeting.Modules.Participants.History[id];
        }
    }
    public class MeetingWrapper
    {
        [JsonProperty("meeting")]
        public MeetingData Meeting { get; set; }
    }
}
