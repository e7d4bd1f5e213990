/*
 * Carries an invite request and turns it into the JSON body the web service client posts. The
 * sender goes under "contactInfo", recipients under "contacts", followed by "subject" and
 * "message". Json.NET serializes each contact on its own, and the result is stored as a JSON
 * string value rather than a nested object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using BribeRa.Mobile.WebServices.Models;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class MeetingInviteParams : IJsonWebServiceContent
    {
        #region Sender

        public string Name { get; set; }
        public string Email { get; set; }

        #endregion

        #region Content

        public string Subject { get; set; }
        public string Message { get; set; }

        #endregion

        #region Recipients

        public List<MeetingInviteContactParams> Contacts { get; set; }

        #endregion

        #region Meeting info

        public int MeetingId { get; set; }
        public string MeetingName { get; set; }

        public double UtcOffset { get; set; }
        public DateTime StartDate { get; set; }
        #endregion

        public string ToJsonContent()
        {
            // Sender name and email are copied into the lower-case "name" and "email" shape, so
            // the stored value has the form "{\"name\":\"...\",\"email\":\"...\"}".
            var contactInfo = new MeetingInviteContactInfoParams {Name = Name, Email = Email};

            var jContactToken = new JObject();
            jContactToken.Add("contactInfo", JsonConvert.SerializeObject(contactInfo));

            var jContacts = new JArray();
            // Contacts must be non-null here; each entry becomes one string element of the array,
            // in list order.
            foreach (var contact in Contacts)
                jContacts.Add(JsonConvert.SerializeObject(contact));

			jContactToken.Add("contacts", jContacts);
			jContactToken.Add("subject", Subject);
			jContactToken.Add("message", Message);

            return jContactToken.ToString();
        }
    }

    /// <summary>
    /// The JsonProperty attributes give these fields lower-case keys when serialized.
    /// </summary>
    public class MeetingInviteContactInfoParams
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }


    public class MeetingInviteContactParams
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
