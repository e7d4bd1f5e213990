/*
 * Builds the socket event that sends one whiteboard stroke for a meeting. The stroke travels under
 * "data" by means of its own ToJObject.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class WhiteboardDrawEvent : UserEvent
    {
        [JsonProperty("data")]
        public WhiteboardDraw Data
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves Data null, so Data must be set before AppendToJObject is called.
        /// </summary>
        public WhiteboardDrawEvent() { }

        public WhiteboardDrawEvent(string meetingHash, MeetingParticipant user, WhiteboardDraw draw)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.WhiteboardDraw;

            User = user;

            // Stores the caller's object by reference, so later changes to draw show up when the
            // event is serialized.
            Data = draw;
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }
}
