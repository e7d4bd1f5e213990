/*
 * Describes one slide by its url and type along with video playback state, and tells image slides
 * from video slides by an exact type string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class PresentationSlide
    {
        private string url;

        [JsonProperty("url")]
        public string Url
        {
            get => url;
            set => url = value;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("isPaused")]
        public bool Paused { get; set; }

        [JsonProperty("currentTime")]
        public double CurrentTime { get; set; }

        /// <summary>
        /// Uses the static object.Equals, so matching is case-sensitive and a null Type makes both
        /// IsImage and IsVideo false.
        /// </summary>
        [JsonIgnore]
        public bool IsImage => Equals("image", Type);

        [JsonIgnore]
        public bool IsVideo => Equals("video", Type);

        /// <summary>
        /// Paused and CurrentTime are not written.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject {["url"] = Url, ["type"] = Type};
        }
    }
}
