/*
 * Builds the message an owner sends to block someone. The constructor stores the owner as User and
 * wraps the blocked participant in ParticipantBlockData. AppendToJObject then adds that payload
 * under "data" after the base fields.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    /// <summary>
    /// The owner blocks another participant: User is the owner and data.participant is the one
    /// being blocked.
    /// </summary>
    public class ParticipantBlockEvent : UserEvent
    {
        [JsonProperty("data")]
        public ParticipantBlockData Data { get; set; }

        public ParticipantBlockEvent(string meetingHash, MeetingParticipant owner, MeetingParticipant blockee)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ParticipantBlocked;
            User = owner;
            Data = new ParticipantBlockData
            {
                Participant = blockee
            };
        }

        /// <summary>
        /// The base fields go in first. JObject.Add then throws if a "data" key is already present,
        /// so the base must not write one.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class ParticipantBlockData
    {
        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        /// <summary>
        /// Throws if Participant is null.
        /// </summary>
        public JObject ToJObject()
        {
            // Nests the blocked participant's own JObject form, so the message carries the owner
            // and the blockee as separate objects.
            return new JObject
            {
                {"participant", Participant.ToJObject()}
            };
        }
    }
}
