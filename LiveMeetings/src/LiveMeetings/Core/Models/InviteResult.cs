/*
 * Deserializes a response holding a single "result" string on top of the WebServiceError base.
 */
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class InviteResult : WebServiceError
    {
        [JsonProperty("result")]
        public string Result { get; set; }
    }
}
