/*
 * Carries a presentation slide change. The full constructor wraps the new slide number in
 * PresentationChangeSlideData, and AppendToJObject writes the user, then data {"newSlideNumber":
 * n}. The parameterless constructor leaves everything unset, and Json.NET can use it for incoming
 * JSON.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class PresentationChangeSlideEvent : UserEvent
    {
        [JsonProperty("data")]
        public PresentationChangeSlideData Data { get; set; }

        public PresentationChangeSlideEvent()
        {
        }

        public PresentationChangeSlideEvent(string meetingHash, MeetingParticipant user, int newSlideNumber)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.PresentationSlideChange;
            User = user;
            Data = new PresentationChangeSlideData
            {
                NewSlideNumber = newSlideNumber
            };
        }

        /// <summary>
        /// The slide number is passed through without a range check, so any int, including a
        /// negative one, goes out as is. Data must be set before this runs.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class PresentationChangeSlideData
    {
        [JsonProperty("newSlideNumber")]
        public int NewSlideNumber { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"newSlideNumber", NewSlideNumber}
            };
        }
    }
}
