/*
 * Deserializes a single "token" string from a response on top of the WebServiceError base.
 */
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class OpenTokToken : WebServiceError
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
