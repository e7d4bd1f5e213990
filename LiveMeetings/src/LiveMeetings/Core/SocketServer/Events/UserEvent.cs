/*
 * Base for participant events. Every subclass constructor runs this constructor first, so each
 * subclass gets device details. AppendToJObject writes the participant under "user", and
 * subclasses extend it.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Core.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Com.BribeRa.Mobile.SocketServer;
    using Xamarin.Forms;

    public class UserEvent : AbstractSocketMessage
    {
        [JsonProperty("user")]
        public MeetingParticipant User { get; set; }
       
        public UserEvent()
        {
            DeviceDetails = new DeviceDetails
            {
                Application = LiveMeetingsApp.ApplicationName,
                Version = LiveMeetingsApp.Version,
                Type = Device.Idiom.ToString().ToLower(),
                Os = Device.RuntimePlatform.ToLower()
            };
        }

        /// <summary>
        /// Subclasses call this before adding "data". Adding a key that already exists to a JObject
        /// throws.
        /// </summary>
        public override void AppendToJObject(JObject obj)
        {
            obj.Add("user", User.ToJObject());
        }
    }
}
