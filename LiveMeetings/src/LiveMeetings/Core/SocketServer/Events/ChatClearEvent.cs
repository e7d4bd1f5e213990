/*
 * Builds a chat-clear event from the meeting hash and the acting participant. It carries no data,
 * so only the user is serialised.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ChatClearEvent : UserEvent
    {
        public ChatClearEvent(string meetingHash, Core.Models.MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ChatClear;
            User = user;
        }
    }
}
