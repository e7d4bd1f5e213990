/*
 * Groups the meeting's modules by their JSON keys; the "draw" key fills Whiteboard, and any module
 * absent from the JSON stays null.
 */
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class Modules
    {
        [JsonProperty("chat")]
        public ChatModules Chat { get; set; }

        [JsonProperty("draw")]
        public WhiteboardModule Whiteboard { get; set; }

        [JsonProperty("files")]
        public FileModule Files { get; set; }

        [JsonProperty("participants")]
        public ParticipantModule Participants { get; set; }

        /// <summary>
        /// Unlike the other modules, MediaPresenter has no enabled flag.
        /// </summary>
        [JsonProperty("mediaPresenter")]
        public MediaPresenterModule MediaPresenter { get; set; }
    }
}
