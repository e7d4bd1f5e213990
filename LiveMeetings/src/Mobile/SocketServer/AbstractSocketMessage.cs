using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.Mobile.SocketServer
{
    /// <summary>
    /// The envelope of every message on the meeting socket. A reply that failed carries Error.
    /// </summary>
    public abstract class AbstractSocketMessage
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("application")]
        public string Application { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonProperty("deviceDetails")]
        public DeviceDetails DeviceDetails { get; set; }

        [JsonProperty("error")]
        public SocketMessageError Error { get; set; }

        [JsonIgnore]
        public bool IsError => Error != null;

        /// <summary>
        /// The envelope's fields, then whatever the message adds in AppendToJObject.
        /// </summary>
        public JObject ToJObject()
        {
            var obj = new JObject
            {
                { "token", Token },
                { "application", Application },
                { "eventType", EventType },
                { "deviceDetails", DeviceDetails == null ? null : JObject.FromObject(DeviceDetails) }
            };
            AppendToJObject(obj);
            return obj;
        }

        public virtual void AppendToJObject(JObject obj)
        {
        }
    }

    public class SocketMessageError
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Tells the server which app and version sends; the server refuses versions it no longer
    /// accepts.
    /// </summary>
    public class DeviceDetails
    {
        [JsonProperty("application")]
        public string Application { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("os")]
        public string Os { get; set; }
    }
}
