using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    /// <summary>
    /// Serialized under the key "inviteHash"; the JSON attribute and ToJObject must use the same
    /// key so both paths produce the same payload.
    /// </summary>
    public class ValidateOwnerUser
    {
        [JsonProperty("inviteHash")]
        public string Token
        {
            get;
            set;
        }

        public JObject ToJObject()
        {
            return new JObject
            {
                { "inviteHash", Token }
            };
        }
    }
    
    /// <summary>
    /// Only the "ssid" field is mapped; any other fields in the JSON are ignored when
    /// deserializing.
    /// </summary>
    public class ValidateOwnerData
    {
        [JsonProperty("ssid")]
        public string JoinToken
        {
            get;
            set;
        }
    }
}
