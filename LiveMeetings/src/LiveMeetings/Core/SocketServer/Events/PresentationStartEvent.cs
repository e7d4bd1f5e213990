/*
 * Builds and reads presentation-start messages. The full constructor wraps the chosen
 * MeetingPresentation in PresentationStartData, and AppendToJObject writes it under "data". The
 * parameterless constructor leaves Data to be filled from incoming JSON, where a startSlide value
 * may also arrive.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    /// <summary>
    /// Starts a presentation for the meeting.
    /// </summary>
    public class PresentationStartEvent : UserEvent
    {
        [JsonProperty("data")]
        public PresentationStartData Data { get; set; }

        /// <summary>
        /// Data stays null here, so AppendToJObject throws unless Data is assigned first.
        /// </summary>
        public PresentationStartEvent()
        {
        }

        public PresentationStartEvent(string meetingHash, MeetingParticipant user, MeetingPresentation presentation)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.PresentationStart;
            User = user;
            Data = new PresentationStartData
            {
                Presentation = presentation
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    /// <summary>
    /// StartSlide is only read from incoming messages; ToJObject writes the presentation only.
    /// </summary>
    public class PresentationStartData
    {
        /// <summary>
        /// Stays 0 when an incoming message has no startSlide key.
        /// </summary>
        [JsonProperty("startSlide")]
        public int StartSlide { get; set; }

        [JsonProperty("presentation")]
        public MeetingPresentation Presentation { get; set; }

        /// <summary>
        /// Throws if Presentation is null.
        /// </summary>
        public JObject ToJObject()
        {
            // Nests the presentation's own JObject form; a sent start never states a slide.
            return new JObject
            {
                {"presentation", Presentation.ToJObject()}
            };
        }
    }
}
