/*
 * Reads a created user from the "name" and "invite_hash" keys, but ToJObject writes the id as
 * camelCase "inviteHash", the key that ChatAuthor and MeetingParticipant read.
 */
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class CreateUser : WebServiceError
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("invite_hash")]
        public string Id { get; set; }

        public JObject ToJObject()
        {
            return new JObject
            {
                ["name"] = Name,
                ["inviteHash"] = Id
            };
        }
    }
}
