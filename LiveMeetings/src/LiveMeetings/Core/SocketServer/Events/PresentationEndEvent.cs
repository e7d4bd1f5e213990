/*
 * Marks the end of a presentation. The full constructor fills the routing fields and the user, the
 * parameterless one leaves them unset, and no data is carried.
 */
using Com.BribeRa.LiveMeetings.Core.Models;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class PresentationEndEvent : UserEvent
    {
        public PresentationEndEvent()
        {
        }

        public PresentationEndEvent(string meetingHash, MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.PresentationEnd;
            User = user;
        }
    }
}
