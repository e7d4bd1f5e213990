/*
 * Builds the socket event that shows or hides the whiteboard for a meeting. The full constructor
 * sets the routing fields, wraps the flag in VisibilityStateData and also attaches device details.
 * AppendToJObject adds the flag under "data" after the base fields.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    public class VisibilityStateEvent : UserEvent
    {
        [JsonProperty("data")]
        public VisibilityStateData Data
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves every field unset, so Data is null and AppendToJObject would throw until Data is
        /// assigned.
        /// </summary>
        public VisibilityStateEvent() { }

        public VisibilityStateEvent(string meetingHash, MeetingParticipant user, bool visible)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.WhiteboardVisibility;

            User = user;

            Data = new VisibilityStateData { Visible = visible };
            // Device values are lowercased, so an Android phone reports Type "phone" and Os
            // "android".
            DeviceDetails = new DeviceDetails
            {
                Application = LiveMeetingsApp.ApplicationName,
                Version = LiveMeetingsApp.Version,
                Type = Device.Idiom.ToString().ToLower(),
                Os = Device.RuntimePlatform.ToString().ToLower()
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class VisibilityStateData
    {
        [JsonProperty("newVisibleState")]
        public bool Visible
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the same key that the attribute on Visible declares.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject
            {
                { "newVisibleState", Visible }
            };
        }
    }
}
