/*
 * Builds a meeting-end event from a meeting hash and the acting participant, with no data beyond
 * the user.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class EndMeetingEvent : UserEvent
    {
        public EndMeetingEvent(string meetingHash, Core.Models.MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.MeetingEnd;
            User = user;
        }
    }
}
