/*
 * Describes one scheduled meeting, either read from a lookup response or built from a recurrence,
 * with computed text for grouping and for showing its time. Equality and hashing use only Id and
 * RecurrenceId. So two occurrences with the same pair count as one meeting in sets and
 * dictionaries, whatever their dates.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.Mobile.Core.Date;
using BribeRa.Mobile.WebServices.Json;
using BribeRa.Mobile.WebServices.Models;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class MeetingLookup : WebServiceError
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("hash")] 
        public string Hash { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// A null value is skipped, leaving DateTime.MinValue; the same holds for start_time and
        /// end_time, and meeting_recurrence_id stays 0.
        /// </summary>
        [JsonProperty("start_date", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Hours added to StartDate in DayName; the value may be fractional or negative.
        /// </summary>
        [JsonProperty("utc_offset")]
        public double UtcOffset { get; set; }

        [JsonProperty("is_private")]
        public bool PrivateMeeting { get; set; }

        /// <summary>
        /// The meeting start time
        /// </summary>
        [JsonProperty("start_time", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime StartTime { get; set; }

        [JsonProperty("end_time", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime EndTime { get; set; }

        [JsonProperty("opentok_session_id")]
        public string OpenTokSession { get; set; }

        [JsonProperty("meeting_recurrence_id", NullValueHandling = NullValueHandling.Ignore)]
        public int RecurrenceId { get; set; }

        [JsonIgnore]
        public bool RecurringMeeting { get; set; }

        [JsonIgnore]
        public string RecurrenceFrequency { get; set; }

        [JsonIgnore]
        public DateTime RecurrenceEndDate { get; set; }

        public bool ShowDescription => !string.IsNullOrWhiteSpace(Description);

        public string GroupName => DayName();
        
        /// <summary>
        /// Shifts StartDate by UtcOffset hours before the today check and the labels; for example,
        /// a StartDate of 03:00 with UtcOffset -5 becomes 22:00 the day before and is grouped under
        /// that day.
        /// </summary>
        private string DayName()
        {
            if (DateUtil.IsToday(StartDate.AddHours(UtcOffset)))
            {
                return AppResources.Today;
            }

            return $"{DateUtil.ToDayName(StartDate.AddHours(UtcOffset), AppResources.Culture)} {DateUtil.ToMonthNameAndDay(StartDate.AddHours(UtcOffset), AppResources.Culture)}";
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For an int, GetHashCode returns the value itself, so Id 5 and RecurrenceId 2
                // give (91 + 5) * 7 + 2 = 674; unchecked lets large ids wrap instead of throwing.
                var hash = 13 * 7 + Id.GetHashCode();
                return hash * 7 + RecurrenceId.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            MeetingLookup objAsMeeting = obj as MeetingLookup;
            if (objAsMeeting == null)
            {
                return false;
            }

            return Id == objAsMeeting.Id && RecurrenceId == objAsMeeting.RecurrenceId;
        }

        public string MeetingStartTime
        {
            get
            {
                // Meeting that are currently up
                if (MeetingCanLaunch)
                {
                    // This branch uses StartDate rather than StartTime, converted to local time.
                    return DateUtil.ToShortTime(StartDate.ToLocalTime(), AppResources.Culture);
                }

                return DateUtil.ToTimeInterval(StartTime.ToLocalTime(), EndTime.ToLocalTime(), AppResources.Culture);
            }
        }

        /// <summary>
        /// True only while EndTime is still DateTime.MinValue, which is what a null or missing
        /// end_time leaves behind.
        /// </summary>
        public bool MeetingCanLaunch
        {
            get
            {
                DateTime empty = DateTime.MinValue;
                return empty.Equals(EndTime);
            }
        }
    }
}
