/*
 * Gathers a meeting's times, text and live data for display. The class has no JSON attributes, so
 * callers fill it, and its computed properties format dates through DateUtil in the app culture.
 */
using System;
using System.Collections.Generic;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.Mobile.Core.Date;
using Newtonsoft.Json;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class Meeting
    {
        public MeetingData Data { get; set; }

        public string Id { get; set; }

        public MeetingParticipant Me { get; set; }

        public DateTime Date { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Meetings dated today group under the Today resource, and all others group under the day
        /// name followed by the month and day.
        /// </summary>
        public string GroupName => DayName();

        /// <summary>
        /// Start and End are formatted as given, with no conversion to local time.
        /// </summary>
        public string TimeSpan => DateUtil.ToTimeInterval(Start, End, AppResources.Culture);

        public string FormattedStartDate => DateUtil.ToMonthNameAndDay(Date, AppResources.Culture);

        public string FormattedStartTime => DateUtil.ToShortTime(Start, AppResources.Culture);

        public string FormattedEndTime => DateUtil.ToShortTime(End, AppResources.Culture);

        /// <summary>
        /// Walks Data, Modules, Participants and History in turn and returns a new empty dictionary
        /// when any link is null, so entries added to that empty result are not kept.
        /// </summary>
        public Dictionary<string, MeetingParticipant> Participants
        {
            get
            {
                if (Data != null && Data.Modules != null && Data.Modules.Participants != null &&
                    Data.Modules.Participants.History != null)
                {
                    return Data.Modules.Participants.History;
                }

                return new Dictionary<string, MeetingParticipant>();
            }
        }

        private string DayName()
        {
            if (DateUtil.IsToday(Date))
            {
                return AppResources.Today;
            }

            return $"{DateUtil.ToDayName(Date, AppResources.Culture)} {DateUtil.ToMonthNameAndDay(Date, AppResources.Culture)}";
        }
    }
}
