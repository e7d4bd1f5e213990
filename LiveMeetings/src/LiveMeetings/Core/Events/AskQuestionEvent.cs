/*
 * Builds the socket event that sends a participant's question to a meeting and defines the data
 * shapes for questions. The constructor fills the inherited token, application, event type and
 * user fields, then wraps the question text in a NewQuestionState. AppendToJObject runs the base
 * version first and then adds a "data" object. QuestionReceivedState and the Message property take
 * part only through their JSON attributes; they never reach the hand-built JObject.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Events
{
    public class AskQuestionEvent : UserEvent
    {
        [JsonProperty("data")]
        public NewQuestionState Data
        {
            get;
            set;
        }

        public AskQuestionEvent(string meetingHash, MeetingParticipant user, string question)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.AskQuestion;

            User = user;

            // Only the text is set here, so Message stays null on outgoing questions.
            Data = new NewQuestionState { Question = question };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            // JObject.Add throws if "data" is already present, and a null Data throws here as
            // well.
            obj.Add("data", Data.ToJObject());
        }
    }

    public class NewQuestionState
    {
        [JsonProperty("text")]
        public string Question
        {
            get;
            set;
        }

        [JsonProperty("message")]
        public QuestionReceivedState Message
        {
            get;
            set;
        }

        /// <summary>
        /// Writes only "text" and leaves out Message, so an attached QuestionReceivedState is not
        /// sent by this path.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject
            {
                { "text", Question }
            };
        }
    }

    public class QuestionReceivedState
    {
        [JsonProperty("text")]
        public string Question
        {
            get;
            set;
        }

        [JsonProperty("author")]
        public MeetingParticipant User
        {
            get;
            set;
        }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(global::BribeRa.Mobile.WebServices.Json.DateTimeConverter))]
        public System.DateTime TimeStamp
        {
            get;
            set;
        }
    }
}
