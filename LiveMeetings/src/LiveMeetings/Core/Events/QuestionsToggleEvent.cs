/*
 * Builds the socket event that turns question access on or off for a meeting. It carries the new
 * on/off value in a QuestionState, which AppendToJObject adds under "data" after the base fields.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Events
{
    public class QuestionsToggleEvent : UserEvent
    {
        [JsonProperty("data")]
        public QuestionState Data
        {
            get;
            set;
        }

        public QuestionsToggleEvent(string meetingHash, MeetingParticipant user, bool newState)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleQuestionAccess;

            User = user;

            // For example, passing false produces a data object of {"newVisibleState": false}.
            Data = new QuestionState { Enabled = newState };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            // This needs Data to be set, which the only constructor does.
            obj.Add("data", Data.ToJObject());
        }
    }

    public class QuestionState
    {
        [JsonProperty("newVisibleState")]
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same "newVisibleState" key as the attribute on Enabled, so hand-built and
        /// attribute-based JSON agree.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject
            {
                { "newVisibleState", Enabled }
            };
        }
    }
}
