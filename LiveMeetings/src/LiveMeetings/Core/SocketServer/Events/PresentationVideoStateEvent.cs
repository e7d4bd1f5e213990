/*
 * Reports play and pause of a video on a presentation slide. Two factory methods build the same
 * shape and differ only in the event type. AppendToJObject writes the user, then data with the
 * slide number and playback position. Incoming JSON fills the same fields through the
 * parameterless constructor.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class PresentationVideoStateEvent : UserEvent
    {
        [JsonProperty("data")]
        public PresentationVideoStateData Data { get; set; }

        public PresentationVideoStateEvent()
        {

        }
        /// <summary>
        /// Example: PlayInstance(hash, user, 3, 12.5) serialises its data as
        /// {"slideNumber":3,"newCurrentTime":12.5}.
        /// </summary>
        public static PresentationVideoStateEvent PlayInstance(string meetingHash, MeetingParticipant user, int slideNumber, double currentTime)
        {
            return new PresentationVideoStateEvent
            {
                Token = meetingHash,
                Application = SocketEventType.Application,
                EventType = SocketEventType.PresentationVideoPlay,
                User = user,
                Data = new PresentationVideoStateData
                {
                    SlideNumber = slideNumber,
                    CurrentTime = currentTime
                }
            };
        }

        /// <summary>
        /// Identical to PlayInstance except for EventType, so a pause is reported with the same
        /// keys. The caller chooses play or pause by which factory it calls.
        /// </summary>
        public static PresentationVideoStateEvent PauseInstance(string meetingHash, MeetingParticipant user, int slideNumber, double currentTime)
        {
            return new PresentationVideoStateEvent
            {
                Token = meetingHash,
                Application = SocketEventType.Application,
                EventType = SocketEventType.PresentationVideoPause,
                User = user,
                Data = new PresentationVideoStateData
                {
                    SlideNumber = slideNumber,
                    CurrentTime = currentTime
                }
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class PresentationVideoStateData
    {
        [JsonProperty("slideNumber")]
        public int SlideNumber { get; set; }

        /// <summary>
        /// This is a double, so fractional playback times keep their decimals on the wire.
        /// </summary>
        [JsonProperty("newCurrentTime")]
        public double CurrentTime { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"slideNumber", SlideNumber},
                {"newCurrentTime", CurrentTime}
            };
        }
    }
}
