/*
 * Deserializes a response holding one "token" string on top of the WebServiceError base.
 */
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class LaunchMeetingToken : WebServiceError
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
