/*
 * Holds an incoming browser-location event, with data.newLocation read into Url. It has no
 * constructor or override of its own, so AppendToJObject writes only the inherited user.
 */
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class BrowserLocationEvent : UserEvent
    {
        [JsonProperty("data")]
        public BrowserLocationData Data { get; set; }
    }

    public class BrowserLocationData
    {
        [JsonProperty("newLocation")]
        public string Url { get; set; }
    }
}
