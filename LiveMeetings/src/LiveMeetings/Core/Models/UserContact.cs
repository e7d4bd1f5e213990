/*
 * Contact with a name, email and phone that serializes to JSON as name, email_address and phone,
 * and raises change notification when its selection changes.
 */
using BribeRa.Mobile.Helpers.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class UserContact : ObservableObject
    {
        private bool isSelected;

        public UserContact()
        {
        }

        public UserContact(string name, string email) : this()
        {
            Name = name;
            Email = email;
        }

        public UserContact(string name, string email, string phone) : this(name, email)
        {
            Phone = phone;
        }

        /// <summary>
        /// Left out of JSON; notifies only on a real change, so setting true twice raises one
        /// event.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A null email is omitted from the JSON instead of being written as null.
        /// </summary>
        [JsonProperty("email_address", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }
    }
}
