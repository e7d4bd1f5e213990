/*
 * Announces that this device is joining a meeting. The constructor copies only Id and Name from
 * the CreateUser into a new participant and sets its mobile platform. Replies fill MeetingData
 * from data.currentMeetingState and MobileOs from mobileType; the inherited AppendToJObject writes
 * neither of them.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class ParticipantJoinEvent : UserEvent
    {
        [JsonProperty("data")] public CurrentMeetingStateWrapper MeetingData { get; set; }

        [JsonProperty("mobileType")] public string MobileOs { get; set; }

        public ParticipantJoinEvent()
        {
        }

        public ParticipantJoinEvent(string meetingHash, CreateUser user)
        {
            Token = meetingHash;               
            Application = SocketEventType.Application;
            EventType = SocketEventType.ParticipantJoin;
            User = new MeetingParticipant { Id = user.Id, Name = user.Name };
            // Only the exact string "Android" selects android; every other platform is reported as
            // "ios".
            if ("Android".Equals(Device.RuntimePlatform))
            {
                User.MobilePlatform = "android";
            }
            else
            {
                User.MobilePlatform = "ios";
            }
        }
    }
    public class CurrentMeetingStateWrapper
    {
        [JsonProperty("currentMeetingState")]
        public MeetingData Meeting { get; set; }
    }
}
