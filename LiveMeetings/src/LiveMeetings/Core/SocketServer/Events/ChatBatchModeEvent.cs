/*
 * Carries a chat batch-mode change, with data.newBatchModeState read into Enabled. AppendToJObject
 * writes only the user, so the Data field never goes out through that path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ChatBatchModeEvent : UserEvent
    {
        [JsonProperty("data")]
        public ChatBatchModeData Data;

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
        }
    }

    public class ChatBatchModeData
    {
        [JsonProperty("newBatchModeState")]
        public bool Enabled { get; set; }
    }
}
