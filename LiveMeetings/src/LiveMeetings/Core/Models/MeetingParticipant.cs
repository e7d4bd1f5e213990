/*
 * Models one meeting participant as read from the participant module's JSON, plus client-only
 * state marked JsonIgnore: the local user's id, a pod number and two privilege flags. The
 * privilege flags gate the Allow properties, and comparing MeId with Id decides whether this entry
 * is the local user. Participants sort by name, while equality and hashing use only Id. So two
 * snapshots of the same person are equal even when their flags differ.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Resources;
using BribeRa.Mobile.WebServices.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public class MeetingParticipant : IComparable
    {
        /// <summary>
        /// Must be set to the local user's id for Me, AllowBlock and Descriptor to give the right
        /// result.
        /// </summary>
        [JsonIgnore]
        public string MeId { get; set; }

        [JsonProperty("socketId")]
        public string SocketId { get; set; }

        [JsonProperty("inviteHash")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("joined")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime JoinTimestamp { get; set; }

        [JsonProperty("isOwner")]
        public bool Owner { get; set; }

        [JsonProperty("isCameraOn")]
        public bool CameraOn { get; set; }

        [JsonProperty("isFullscreen")]
        public bool Fullscreen { get; set; }

        [JsonProperty("isMinimized")]
        public bool Minimized { get; set; }

        [JsonProperty("isPaused")]
        public bool Paused { get; set; }

        [JsonProperty("isMuted")]
        public bool Muted { get; set; }
        
        [JsonProperty("hasAllowedMediaAccess")]
        public bool AllowMediaAccess { get; set; }

        [JsonProperty("streamHasLocked")]
        public bool StreamLocked { get; set; }

        [JsonProperty("isPresenter")]
        public bool Presenter { get; set; }

        [JsonProperty("mobileType")]
        public string MobilePlatform { get; set; }

        [JsonIgnore]
        public int PodNumber { get; set; }

        /// <summary>
        /// Resolves to the static object.Equals, which compares the strings by value and is also
        /// true when both MeId and Id are null.
        /// </summary>
        [JsonIgnore]
        public bool Me => Equals(MeId, Id);

        [JsonIgnore]
        public bool OwnerPrivilege { get; set; }

        [JsonIgnore]
        public bool PresenterPrivilege { get; set; }

        [JsonIgnore]
        public bool AllowBlock => OwnerPrivilege && !Me;

        /// <summary>
        /// Depends on CameraOn rather than Muted, so with OwnerPrivilege set but the camera off,
        /// muting is not allowed.
        /// </summary>
        [JsonIgnore]
        public bool AllowMute => OwnerPrivilege && CameraOn;

        [JsonIgnore]
        public bool AllowMakePresenter => OwnerPrivilege;

        [JsonIgnore]
        public bool AllowToggleAttendeePod => OwnerPrivilege;

        [JsonIgnore]
        public string MicIcon => Muted ? "ic_mic_off_white_24dp" : "ic_mic_white_24dp";

        [JsonIgnore]
        public string CameraIcon => CameraOn ? "ic_videocam_white_24dp" : "ic_videocam_off_white_24dp";

        /// <summary>
        /// Gives "(You)" for the local user, "(Host)" for the owner, and empty text otherwise;
        /// "(You)" wins when both hold.
        /// </summary>
        [JsonIgnore]
        public string Descriptor
        {
            get
            {
                var descriptor = "";
                if (Me)
                {
                    descriptor = AppResources.You;
                }
                else if (Owner)
                {
                    descriptor = AppResources.Host;
                }
                return descriptor;
            }
        }

        /// <summary>
        /// Always joins with a space, so an empty Descriptor leaves a trailing space after the
        /// name.
        /// </summary>
        [JsonIgnore]
        public string NameAndDescriptor => Name + " " + Descriptor;

        /// <summary>
        /// Name is written only when non-empty, and the other listed fields are always written;
        /// socket id, username, join time and the view flags are left out.
        /// </summary>
        public JObject ToJObject()
        {
            var json = new JObject();
            json.Add("inviteHash", Id);
            if (!string.IsNullOrEmpty(Name))
            {
                json.Add("name", Name);
            }
            json.Add("mobileType", MobilePlatform);
            json.Add("isOwner", Owner);
            json.Add("isPresenter", Presenter);
            json.Add("isCameraOn", CameraOn);
            json.Add("isPaused", Paused);
            json.Add("isMuted", Muted);
            return json;
        }

        /// <summary>
        /// Throws InvalidCastException when the argument is not a participant; the order follows
        /// Name's culture-sensitive string comparison, and Name must be non-null.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            MeetingParticipant user = (MeetingParticipant) obj;
            return Name.CompareTo(user.Name);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash is 91 plus the hash of the Id string, so Id must be non-null; this
                // matches Equals, which compares Id alone.
                return 13 * 7 + Id.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            MeetingParticipant objAsMeeting = obj as MeetingParticipant;
            if (objAsMeeting == null)
            {
                return false;
            }

            return Id == objAsMeeting.Id;
        }
    }
}
