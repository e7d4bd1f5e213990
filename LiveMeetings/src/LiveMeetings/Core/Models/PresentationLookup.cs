/*
 * Describes a presentation with a default id and optional per-language ids, each held as a
 * PresentationId of an id and a language.
 */
using System.Collections.Generic;
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class PresentationLookup : WebServiceError
    {
        [JsonProperty("default")]
        public PresentationId Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("languages")]
        public List<PresentationId> Languages { get; set; }

        /// <summary>
        /// True for any non-empty Languages list; a null or empty list gives false.
        /// </summary>
        [JsonIgnore]
        public bool Corporate => Languages != null && Languages.Count > 0;
    }

    public class PresentationId
    {
        [JsonProperty("id")] 
        public string Id { get; set; }
        [JsonProperty("language")]
        public string Language { get; set; }
    }
}
