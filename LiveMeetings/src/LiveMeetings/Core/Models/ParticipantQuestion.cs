/*
 * Pairs a participant with a question text and its time; TimeStampForDisplay converts the stamp to
 * local time and formats it as a short time in the app culture.
 */
using BribeRa.Mobile.Helpers.Models;
using System;
using Com.BribeRa.Mobile.Core.Date;
using Com.BribeRa.LiveMeetings.Core.Resources;
namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class ParticipantQuestion : ObservableObject
    {
        public MeetingParticipant User { get; set; }

        public string Question { get; set; }

        public DateTime TimeStamp { get; set; }

        public string TimeStampForDisplay
        {
            get
            {
                return DateUtil.ToShortTime(TimeStamp.ToLocalTime(), AppResources.Culture);
            }
        }
    }
}
