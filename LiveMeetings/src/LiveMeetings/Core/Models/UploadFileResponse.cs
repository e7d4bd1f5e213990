/*
 * Deserializes a single "url" string from a response on top of the WebServiceError base.
 */
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class UploadFileResponse : WebServiceError
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
