/*
 * Holds a presentation's id, name and slides as read from JSON, and rebuilds a JObject that
 * carries only each slide's url and type.
 */
using System.Collections.Generic;
using System.Linq;
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class MeetingPresentation : WebServiceError
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slides")]
        public List<PresentationSlide> Slides { get; set; }

        /// <summary>
        /// slideNumber is 1-based, so 1 reads the first slide; a null Slides gives false, and a
        /// number outside 1 to Count throws ArgumentOutOfRangeException.
        /// </summary>
        public bool IsVideoSlide(int slideNumber)
        {
            return Slides != null && Slides.ElementAt(slideNumber - 1).IsVideo;
        }

        public JObject ToJObject()
        {
            var json = new JObject {["id"] = Id, ["name"] = Name};

            var slideArr = new JArray();

            foreach (var slide in Slides)
            {
                slideArr.Add(slide.ToJObject());
            }

            json["slides"] = slideArr;
            return json;
        }
    }
}
