/*
 * Drives the join sequence for a meeting over a socket connection and web posts, leaving the final
 * join step to subclasses. The caller connects first, which subscribes the event handler; then it
 * either creates a participant user by web post or answers an owner validation, and either way a
 * participant-join event is emitted. The join reply for this client's user triggers a
 * meeting-state request, and a good state reply fills Meeting and calls JoinMeeting on the main
 * thread. The User property carries the participant identity across these steps. Any error reply
 * clears IsLoading, is logged and shows a message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LiveMeetings.Analytics;
using LiveMeetings.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public abstract class AbstractJoinMeetingViewModel : LiveMeetingsWebServiceViewModel
    {
        private Meeting meeting;
        public Meeting Meeting
        {
            get
            {
                return meeting;
            }

            set
            {
                meeting = value;
            }
        }

        /// <summary>
        /// Shared across the join steps: set by CreateUser or by an owner validation, and its Id
        /// picks out this client's own join reply in the event handler.
        /// </summary>
        protected CreateUser User { get; set; }

        public AbstractJoinMeetingViewModel()
        {
        }

        /// <summary>
        /// Each call adds the handler again, so pair it with DisconnectFromSocketServer to keep
        /// every event from being handled more than once.
        /// </summary>
        public void ConnectToSocketServer(string meetingHash)
        {

            LiveMeetingsApp.CurrentMeetingId = meetingHash;
            LiveMeetingsApp.SocketServer.EventReceived += socketServerEventHandler;
            LiveMeetingsApp.SocketServer.Connect(WebServices.SocketServer, WebServices.SocketServerPort, 5);
        }

        public void DisconnectFromSocketServer()
        {
            LiveMeetingsApp.SocketServer.EventReceived -= socketServerEventHandler;
            LiveMeetingsApp.SocketServer.Disconnect();
        }


        /// <summary>
        /// Meeting must be set before this is called, because a successful join assigns Meeting.Id.
        /// </summary>
        public async Task CreateUser(string meetingHash, string name)
        {
            IsLoading = true;
            // A user already created without error is reused, so a retry skips the post and only
            // emits the join event again.
            if (User == null || User.IsError)
            {
                // The join time is the current UTC time in ISO 8601 form with milliseconds and a
                // trailing Z.
                KeyValuePair<string, string>[] postBody = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("name", name),
                    new KeyValuePair<string, string>("state", "joined"),
                    new KeyValuePair<string, string>("joinTime", DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"))
                };

                User = await Post<CreateUser>(GetCreateUserUrl(meetingHash), postBody, "CreateUser");

                // On error User keeps the failed result, so the check below skips the join and the
                // next call posts again.
                if (User.IsError)
                {
                    IsLoading = false;

                    AnalyticsHelper.JustLog("CreateParticipantError", new Dictionary<string, string>
                    {
                        ["Code"] = User.Code.ToString() ?? "",
                        ["Message"] = User.Message,
                    });

                    // The error message is shown through the main thread because the post may
                    // resume on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LiveMeetingsApp.Error(AppResources.CouldNotJoinMeeting);
                    });

                }


            }

            if (!User.IsError)
            {
                // The join page fills its name entry from this the next time.
                Preferences.Set(PreferenceKeys.JoinMeetingNameKey, name);
                Meeting.Id = meetingHash;
                // Its reply arrives through socketServerEventHandler as a ParticipantJoin event
                // and carries the token used for the meeting state request.
                var participantJoin = new ParticipantJoinEvent(meetingHash, User);

                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, participantJoin.ToJObject());

            }
        }

        /// <summary>
        /// Requests both permissions when either is missing, even one already granted; it returns
        /// true only if both end up granted. For example, camera granted and microphone denied
        /// leads to two requests, and a microphone denial still gives false.
        /// </summary>
        public async Task<bool> CheckVideoPermission()
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            var microPhoneStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();

            if (cameraStatus != PermissionStatus.Granted || microPhoneStatus != PermissionStatus.Granted)
            {
                var cameraResult = await Permissions.RequestAsync<Permissions.Camera>();
                var microPhoneResult = await Permissions.RequestAsync<Permissions.Microphone>();

                return (PermissionStatus.Granted == cameraResult) && (PermissionStatus.Granted == microPhoneResult);
            }

            return true;
        }

        public async Task<OpenTokToken> GetOpenTokToken(string meetingHash)
        {
            // Posts an empty body; the meeting hash fills the URL template.
            return await Post<OpenTokToken>(string.Format(WebServices.PostOpenTokToken, meetingHash), new KeyValuePair<string, string>[] { }, "GetOpenTokToken");
        }

        /// <summary>
        /// Same body as GetLiveSwitchJoinToken but a different URL, and the response is read as an
        /// OpenTokToken.
        /// </summary>
        public async Task<OpenTokToken> GetLiveSwitchRegisterToken(string meetingHash, string userId, string deviceId, string clientId)
        {
            var postBody = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("userId", userId),
                new KeyValuePair<string, string>("deviceId", deviceId),
                new KeyValuePair<string, string>("clientId", clientId),
            };

            return await Post<OpenTokToken>(string.Format(WebServices.PostLiveSwitchRegisterToken, meetingHash), postBody, "GetLiveSwitchRegisterToken");
        }

        public async Task<LaunchMeetingToken> GetLiveSwitchJoinToken(string meetingHash, string userId, string deviceId, string clientId)
        {
            var postBody = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("userId", userId),
                new KeyValuePair<string, string>("deviceId", deviceId),
                new KeyValuePair<string, string>("clientId", clientId),
            };

            return await Post<LaunchMeetingToken>(string.Format(WebServices.PostLiveSwitchJoinToken, meetingHash), postBody, "GetLiveSwitchJoinToken");
        }


        /// <summary>
        /// Every event is logged before dispatch; event types other than the three below are
        /// ignored.
        /// </summary>
        private void socketServerEventHandler(object sender, EventReceivedEventArgs args)
        {
            AnalyticsHelper.JustLog("SocketEventReceivedInJoinMeeting", new Dictionary<string, string>
            {
                ["Event"] = args.Response.GetEventType(),
                ["Data"] = args.Response.GetResponse().ToString(),
            });

            switch (args.Response.GetEventType())
            {
                case SocketEventType.ParticipantJoin:
                    var participantJoin = args.Response.GetResponse().ToObject<ParticipantJoinEvent>();
                    // Other participants' joins reach this client too; only its own user's is the
                    // reply to its join.
                    if (participantJoin.IsError || Equals(participantJoin.User?.Id, User?.Id))
                    {
                        handleParticipantJoin(participantJoin);
                    }
                    break;

                case SocketEventType.MeetingCurrentState:
                    var currentState = args.Response.GetResponse().ToObject<MeetingCurrentStateEvent>();
                    handleMeetingCurrentState(currentState);
                    break;

                case SocketEventType.ValidateOwner:
                    var ownerEvent = args.Response.GetResponse().ToObject<ValidateOwnerEvent>();
                    handleValidateOwner(ownerEvent);
                    break;
            }

        }

        public abstract void JoinMeeting();

        /// <summary>
        /// An error reply stops the sequence here; otherwise the token and user from the reply go
        /// into a meeting current state request on the socket.
        /// </summary>
        private void handleParticipantJoin(ParticipantJoinEvent participantJoin)
        {
            if (participantJoin.IsError)
            {
                IsLoading = false;
                AnalyticsHelper.JustLog("ParticipantJoinError", new Dictionary<string, string>
                {
                    ["Code"] = participantJoin.Error.Code ?? "",
                    ["Message"] = participantJoin.Error.Message,
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only this error code shows the server's own message; every other code shows
                    // the generic join failure text.
                    if (participantJoin.Error.Code == "INVALID_DEVICE_DETAILS")
                    {
                        LiveMeetingsApp.Error(participantJoin.Error.Message);
                    }
                    else
                    {
                        LiveMeetingsApp.Error(AppResources.CouldNotJoinMeeting);
                    }
                    
                });
                return;
            }

            var currentState = new MeetingCurrentStateEvent(participantJoin.Token, participantJoin.User);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, currentState.ToJObject());
        }

        /// <summary>
        /// The last step of the sequence: an error ends it, and success hands control to the
        /// subclass.
        /// </summary>
        private void handleMeetingCurrentState(MeetingCurrentStateEvent currentState)
        {
            if (currentState.IsError)
            {
                IsLoading = false;
                AnalyticsHelper.JustLog("MeetingCurrentStateError", new Dictionary<string, string>
                {
                    ["Code"] = currentState.Error.Code ?? "",
                    ["Message"] = currentState.Error.Message,
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    LiveMeetingsApp.Error(AppResources.CouldNotJoinMeeting);
                });
                return;
            }

            // The handler is removed before joining so later socket events no longer reach this
            // view model; the connection itself stays open.
            LiveMeetingsApp.SocketServer.EventReceived -= socketServerEventHandler;

            Meeting.Data = currentState.Data.Meeting;
            // Me is the participant in the state data whose id matches the user from the reply.
            Meeting.Me = currentState.GetParticipant(currentState.User.Id);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Run on the main thread because socket events can arrive on other threads and
                // JoinMeeting is left to the subclass.
                JoinMeeting();
            });
        }

        /// <summary>
        /// Lets an owner join without CreateUser: the join token from the reply becomes the user
        /// id.
        /// </summary>
        private void handleValidateOwner(ValidateOwnerEvent ownerEvent)
        {
            if (ownerEvent.IsError)
            {
                IsLoading = false;
                AnalyticsHelper.JustLog("ValidateOwnerError", new Dictionary<string, string>
                {
                    ["Code"] = ownerEvent.Error.Code ?? "",
                    ["Message"] = ownerEvent.Error.Message,
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Owner failures show the launch error text rather than the join error text.
                    LiveMeetingsApp.Error(AppResources.LaunchMeetingError);
                });
                return;
            }

            // Because User.Id is now the join token, the ParticipantJoin reply to this emit passes
            // the own-user check in the event handler.
            User = new CreateUser { Id = ownerEvent.Data.JoinToken };
            var participantJoin = new ParticipantJoinEvent(ownerEvent.Token, User);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, participantJoin.ToJObject());

        }
    }
}
