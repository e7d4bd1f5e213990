/*
 * Builds media-access messages. The constructor copies the participant into both User and
 * AccessData, alongside the new access flag. AppendToJObject writes the base fields, then the data
 * object, whose ToJObject nests the participant's own JObject. The parameterless constructor
 * serves incoming JSON.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    /// <summary>
    /// Grants or revokes a participant's media access; the user is both sender and subject.
    /// </summary>
    public class ToggleMediaAccessEvent : UserEvent
    {
        [JsonProperty("data")]
        public AccessData Data { get; set; }

        /// <summary>
        /// Leaves Data null, so calling AppendToJObject before Data is set throws.
        /// </summary>
        public ToggleMediaAccessEvent()
        {
        }

        public ToggleMediaAccessEvent(string token, MeetingParticipant user, bool mediaAccess)
        {
            Token = token;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleMediaAccess;
            User = user;
            // The subject in data.participant is the same user as the sender, so this constructor
            // cannot name a different participant.
            Data = new AccessData()
            {
                MediaAccessState = mediaAccess,
                Participant = user
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    /// <summary>
    /// Throws in ToJObject if Participant is null.
    /// </summary>
    public class AccessData
    {
        [JsonProperty("newMediaAccessState")]
        public bool MediaAccessState { get; set; }

        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        public JObject ToJObject()
        {
            // For example, revoking access gives {"newMediaAccessState":false,"participant":{...}}
            // under "data".
            return new JObject
            {
                {"newMediaAccessState", MediaAccessState},
                {"participant", Participant.ToJObject()}
            };
        }
    }
}
