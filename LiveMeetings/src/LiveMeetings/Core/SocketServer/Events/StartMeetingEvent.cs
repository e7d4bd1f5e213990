/*
 * Builds a meeting-start event from the meeting hash and the participant starting it, with no data
 * beyond the user.
 */
using Com.BribeRa.LiveMeetings.Core.Models;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class StartMeetingEvent : UserEvent
    {
        public StartMeetingEvent(string meetingHash, MeetingParticipant meetingParticipant)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.MeetingStart;
            User = meetingParticipant;

        }
    }
}
