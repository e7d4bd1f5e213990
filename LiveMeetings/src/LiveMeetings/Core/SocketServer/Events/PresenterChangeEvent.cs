/*
 * Hands the presenter role to another participant. The owner goes in as the sending user, and the
 * new presenter is written inside data as data.newPresenter. Incoming JSON may also carry
 * data.currentMeetingState, which is read into MeetingState but not written by ToJObject.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class PresenterChangeEvent : UserEvent
    {
        [JsonProperty("data")]
        public PresenterChangeData Data { get; set; }

        public PresenterChangeEvent()
        {
        }

        public PresenterChangeEvent(string meetingHash, MeetingParticipant owner, MeetingParticipant newPresenter)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.TogglePresenterChange;
            User = owner;
            Data = new PresenterChangeData
            {
                Participant = newPresenter
            };
        }

        /// <summary>
        /// The owner goes under "user" and the new presenter under "data", so the two can be
        /// different participants.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class PresenterChangeData
    {
        [JsonProperty("newPresenter")]
        public MeetingParticipant Participant { get; set; }

        [JsonProperty("currentMeetingState")]
        public MeetingData MeetingState { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"newPresenter", Participant.ToJObject()}
            };
        }
    }
}
