/*
 * Turns a participant's camera on or off in a given pod. The owner is sent as the user, and the
 * target participant, pod number and new state go in data. ToJObject writes all three data keys
 * every time, so a pod of zero is sent as 0 rather than left out.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer.Events
{
    using Core.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ToggleCameraEvent : UserEvent
    {
        [JsonProperty("data")]
        public ToggleCameraData Data { get; set; }


        public ToggleCameraEvent(string meetingHash, MeetingParticipant owner, MeetingParticipant meetingParticipant,
            int podNumber, bool cameraState)
        {
            Token = meetingHash;
            Application = SocketEventType.Application;
            EventType = SocketEventType.ToggleCamera;
            User = owner;
            Data = new ToggleCameraData
            {
                Participant = meetingParticipant,
                PodNumber = podNumber,
                CameraState = cameraState
            };
        }

        public override void AppendToJObject(JObject obj)
        {
            base.AppendToJObject(obj);
            obj.Add("data", Data.ToJObject());
        }
    }

    public class ToggleCameraData
    {
        [JsonProperty("participant")]
        public MeetingParticipant Participant { get; set; }

        /// <summary>
        /// Ignoring a null keeps the pod at zero, as a turn-off may carry no pod, rather than
        /// failing on a non-nullable int.
        /// </summary>
        [JsonProperty("podNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int PodNumber { get; set; }

        [JsonProperty("newCameraState")]
        public bool CameraState { get; set; }

        /// <summary>
        /// Example: turning a camera off with pod 0 gives data
        /// {"participant":{...},"podNumber":0,"newCameraState":false}. The ignore setting on
        /// PodNumber affects only Json.NET reading and writing, not this method.
        /// </summary>
        public JObject ToJObject()
        {
            return new JObject
            {
                {"participant", Participant.ToJObject()},
                {"podNumber", PodNumber},
                {"newCameraState", CameraState}
            };
        }
    }
}
