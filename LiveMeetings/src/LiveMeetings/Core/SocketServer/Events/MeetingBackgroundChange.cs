/*
 * Builds and reads meeting background changes. The constructor puts the background name in a
 * BackgroundWrapper and adds a CustomBackground only when a URL is given. AppendToJObject writes
 * the user, then the wrapper as data. Json.NET ignores CustomBackground's Name and
 * BackgroundColor, and neither is written.
 */
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class MeetingBackgroundChange : UserEvent
    {
        [JsonProperty("data")]
        public BackgroundWrapper Data { get; set; }

        /// <summary>
        /// Leaves Token, EventType, User and Data unset. Data must be filled, for example by
        /// reading JSON, before AppendToJObject runs.
        /// </summary>
        public MeetingBackgroundChange()
        {

        }

        public MeetingBackgroundChange(string meetingHash, Core.Models.MeetingParticipant user, string name, string customUrl = null)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.MeetingBackgroundChange;
            User = user;
            Data = new BackgroundWrapper { Background = name };
            // Only null skips the custom background; an empty string still adds one.
            if (customUrl != null)
            {
                Data.CustomBackground = new CustomBackground
                {
                    Url = customUrl
                };
            }
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class BackgroundWrapper
    {
        [JsonProperty("newBackgroundName")]
        public string Background { get; set; }

        [JsonProperty("newCustomBackground")]
        public CustomBackground CustomBackground { get; set; }

        /// <summary>
        /// Example: name "beach" with URL u gives
        /// {"newBackgroundName":"beach","newCustomBackground":{"url":u}}. Without a custom
        /// background, the second key is absent.
        /// </summary>
        public JObject ToJObject()
        {
            var obj = new JObject
            {
                {"newBackgroundName", Background}
            };
            if (CustomBackground != null)
            {
                obj.Add("newCustomBackground", CustomBackground.ToJObject());
            }
            return obj;
        }
    }

    public class CustomBackground
    {
        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonIgnore]
        public string BackgroundColor { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                {"url",  Url}
            };
        }
    }
}
