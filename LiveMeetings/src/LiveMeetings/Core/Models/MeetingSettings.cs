/*
 * Maps meeting settings JSON, a background name with an optional custom background URL, plus logo
 * data made of an image URL and dimensions.
 */
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class MeetingSettings
    {
        [JsonProperty("background")]
        public string Background { get; set; }

        [JsonProperty("customBackground")]
        public CustomBackground CustomBackground { get; set; }
    }

    public class CustomBackground
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class Logo
    {
        [JsonProperty("image")]
        public string ImageUrl { get; set; }

        [JsonProperty("dimensions")]
        public Dimensions Dimensions { get; set; }
    }

    /// <summary>
    /// Height and width are kept as the strings read from JSON and are not parsed as numbers.
    /// </summary>
    public class Dimensions
    {
        [JsonProperty("height")]
        public string Height { get; set; }

        [JsonProperty("width")]
        public string Width { get; set; }
    }
}
