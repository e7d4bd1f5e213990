/*
 * Holds the live meeting state read from JSON: who owns and presents, stream ids, settings, and
 * the module tree that Meeting.Participants reads.
 */
using System;
using BribeRa.Mobile.WebServices.Json;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class MeetingData
    {
        [JsonProperty("uuid")]
        public string Id { get; set; }

        /// <summary>
        /// A null "started" is skipped, which leaves StartTime at default(DateTime), whose year is
        /// 1; Started below reads that as not started.
        /// </summary>
        [JsonProperty("started", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime StartTime { get; set; }

        [JsonProperty("finished")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime EndTime { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("presenter")]
        public string Presenter { get; set; }

        [JsonProperty("streams")]
        public string[] Streams { get; set; }

        [JsonProperty("settings")]
        public MeetingSettings Settings { get; set; }

        [JsonProperty("modules")]
        public Modules Modules { get; set; }

        [JsonIgnore]
        public bool Started => StartTime.Year != 1;
    }
}
