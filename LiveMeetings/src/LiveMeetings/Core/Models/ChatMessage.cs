/*
 * Holds one chat message parsed from JSON and builds its sender line; messages sort by timestamp
 * through CompareTo.
 */
using System;
using Com.BribeRa.Mobile.Core.Date;
using BribeRa.Mobile.WebServices.Json;
using Newtonsoft.Json;
using Com.BribeRa.LiveMeetings.Core.Resources;
namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class ChatMessage : IComparable
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; set; }

        [JsonProperty("author")]
        public ChatAuthor Author { get; set; }

        public bool IsMe { get; set; }

        /// <summary>
        /// For the local user only the local short time shows, and for anyone else it is the
        /// author's name, a dash, then the time; Author must be non-null when IsMe is false.
        /// </summary>
        public string Sender
        {
            get
            {
                if (IsMe)
                {
                    return DateUtil.ToShortTime(Timestamp.ToLocalTime(), AppResources.Culture);
                }

                return $"{Author.Name} - {DateUtil.ToShortTime(Timestamp.ToLocalTime(), AppResources.Culture)}";
            }
        }

        /// <summary>
        /// A null argument sorts before this message; otherwise the message with the earlier
        /// Timestamp sorts first.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            ChatMessage message = obj as ChatMessage;
            return Timestamp.CompareTo(message.Timestamp);
        }
    }
}
