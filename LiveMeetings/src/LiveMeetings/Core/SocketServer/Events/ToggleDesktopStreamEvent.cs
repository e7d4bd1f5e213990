/*
 * Holds a desktop stream toggle read from JSON, with data.newStreamState in Data.StreamState. Its
 * only constructor sets no token, event type or data.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ToggleDesktopStreamEvent : UserEvent
    {
        [JsonProperty("data")]
        public DesktopStreamData Data { get; set; }

        public ToggleDesktopStreamEvent()
        {
        }
    }

    public class DesktopStreamData
    {
        [JsonProperty("newStreamState")]
        public bool StreamState { get; set; }
    }
}
