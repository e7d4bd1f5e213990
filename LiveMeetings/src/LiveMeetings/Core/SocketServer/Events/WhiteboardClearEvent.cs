/*
 * Builds the socket event that clears the whiteboard for a meeting; it carries no data of its own.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class WhiteboardClearEvent : UserEvent
    {
        /// <summary>
        /// There is no AppendToJObject override, so only the base fields are written.
        /// </summary>
        public WhiteboardClearEvent(string meetingHash, MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.WhiteboardClear;

            User = user;
        }
    }
}
