/*
 * Describes a recurring meeting series with its scheduled start dates and expands it into
 * MeetingLookup items.
 */
using System;
using System.Collections.Generic;
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class RecurrenceLookup : WebServiceError
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("scheduled_start_dates")]
        public List<DateTime> StartDates { get; set; }

        /// <summary>
        /// Makes one item per date, in list order, each with Id left at 0 and RecurrenceId set to
        /// this Id; StartDates must be non-null, and an empty list gives an empty result.
        /// </summary>
        public List<MeetingLookup> ToMeetings()
        {
            var meetings = new List<MeetingLookup>();
            foreach(var date in StartDates)
            {
                meetings.Add(new MeetingLookup
                {
                    RecurrenceId = Id,
                    Name = Name,
                    Description = Description,
                    StartDate = date
                });
            }
            return meetings;
        }
    }
}
