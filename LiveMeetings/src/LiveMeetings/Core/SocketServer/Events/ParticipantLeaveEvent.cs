/*
 * Builds a leave event for a participant, with no outgoing data. When read from JSON,
 * data.fromBlockEvent goes into Data.Blocked. The constructor leaves Data null.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ParticipantLeaveEvent : UserEvent
    {
        [JsonProperty("data")]
        public ParticipantLeaveData Data { get; set; }

        public ParticipantLeaveEvent(string meetingHash, MeetingParticipant participant)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ParticipantLeave;
            User = participant;
        }
    }

    public class ParticipantLeaveData
    {
        [JsonProperty("fromBlockEvent")]
        public bool Blocked { get; set; }
    }
}
