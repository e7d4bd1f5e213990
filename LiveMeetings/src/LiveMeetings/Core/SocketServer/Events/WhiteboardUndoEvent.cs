/*
 * Builds the socket event that undoes a whiteboard step for a meeting; it carries no data of its
 * own.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class WhiteboardUndoEvent : UserEvent
    {
        /// <summary>
        /// There is no AppendToJObject override, so only the base fields are written.
        /// </summary>
        public WhiteboardUndoEvent(string meetingHash, MeetingParticipant user)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.WhiteboardUndo;

            User = user;
        }
    }
}
