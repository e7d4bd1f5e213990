/*
 * Builds the pause toggle message. The constructor puts the one participant into User, and also
 * into PauseStreamData together with the new state. AppendToJObject adds that data after the base
 * fields, so the receiver gets the participant at both levels.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Core.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Sets a participant's pause state; the participant is both sender and subject.
    /// </summary>
    public class PauseStreamEvent : UserEvent
    {
        [JsonProperty("data")] public PauseStreamData Data { get; set; }

        public PauseStreamEvent(string token, MeetingParticipant participant, bool newPauseState)
        {
            Token = token;
            Application = SocketEventType.Application;
            EventType = SocketEventType.TogglePause;
            User = participant;
            Data = new PauseStreamData
            {
                PauseState = newPauseState,
                Participant = participant
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            // JObject.Add throws if a "data" key already exists, so the base fields must not
            // include one.
            obj.Add("data", Data.ToJObject());
        }
    }

    /// <summary>
    /// Writes newPauseState along with the full participant; a null participant throws.
    /// </summary>
    public class PauseStreamData
    {
        [JsonProperty("newPauseState")]
        public bool PauseState { get; set; }

        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        public JObject ToJObject()
        {
            // For example, pausing gives {"newPauseState":true,"participant":{...}}, with the
            // participant's own ToJObject output nested inside.
            return new JObject
            {
                {"newPauseState", PauseState},
                {"participant", Participant.ToJObject() }
            };
        }
    }
}
