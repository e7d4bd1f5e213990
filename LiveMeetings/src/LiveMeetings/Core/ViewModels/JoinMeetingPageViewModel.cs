/*
 * Prepares a meeting for joining, either right away as an attendee or, when the owner flag is
 * passed, when LaunchMeetingAsOwner is called. Both paths look up the meeting by hash, fetch an
 * OpenTok token for the lookup's hash, create an OpenTok session, and copy the lookup into a new
 * Meeting with its times in local time. An owner then sends a ValidateOwnerEvent once the socket
 * server connects. An attendee with an invite hash reuses or fetches User and sends a
 * ParticipantJoinEvent. JoinMeeting then reports the user's identity to analytics and hands
 * Meeting to the app.
 */
using System;
using System.Threading.Tasks;
using LiveMeetings.Analytics;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class JoinMeetingPageViewModel : AbstractJoinMeetingViewModel
    {
        private bool meetingNotFound;

        /// <summary>
        /// Chooses the path: the constructor runs the attendee lookup only when this is false, and
        /// JoinMeeting uses it to pick which name to report.
        /// </summary>
        private bool LaunchAsOwner;
        private String MeetingHash;
        private String InviteHash;

        /// <summary>
        /// An End equal to DateTime.MinValue means the lookup had no end time, because End is only
        /// copied when EndTime isn't MinValue. Both flags are false while Meeting is null or
        /// MeetingNotFound is true.
        /// </summary>
        public bool MeetingHasEnded => !MeetingNotFound && Meeting != null && Meeting.End != DateTime.MinValue;
        public bool MeetingNotEnded => !MeetingNotFound && Meeting != null && Meeting.End == DateTime.MinValue;

        public bool MeetingNotFound
        {
            get { return meetingNotFound; }
            set
            {
                meetingNotFound = value;
                OnPropertyChanged("MeetingNotFound");
            }
        }

        /// <summary>
        /// Starts as the not-found message; the attendee lookup replaces it with the
        /// private-meeting message when there is no invite hash.
        /// </summary>
        private string noJoinText = AppResources.MeetingNotFound;
        public string NoJoinText
        {
            get { return noJoinText; }
            set
            {
                noJoinText = value;
                OnPropertyChanged("NoJoinText");
            }
        }

        public JoinMeetingPageViewModel(bool launchAsOwner, String meetingHash, String inviteHash)
        {
            LaunchAsOwner = launchAsOwner;
            MeetingHash = meetingHash;
            InviteHash = inviteHash;

            // The task is not awaited, so the lookup goes on after the constructor returns and its
            // results reach the page through property change notifications. Owners must call
            // LaunchMeetingAsOwner themselves.
            if(!LaunchAsOwner)
                LookupMeetingForAttendee();
        }

        public async Task LaunchMeetingAsOwner()
        {
            AnalyticsHelper.JustLog("LaunchMeetingAsOwner");

            IsLoading = true;
            //Here we must do meeting lookup to get the meeting title and so fort.
            MeetingLookup lookup = await Get<MeetingLookup>(GetMeetingLookupUrl(MeetingHash), "LaunchMeetingAsOwner");
            // A failed lookup sets MeetingNotFound so the page can show NoJoinText.
            if(lookup.IsError)
            {
                MeetingNotFound = true;
                IsLoading = false;
                return;
            }
            
            OpenTokToken opentoken = await GetOpenTokToken(lookup.Hash);
            if(opentoken.IsError)
            {
                IsLoading = false;
                LiveMeetingsApp.Error(AppResources.OpenTokTokenError);
                return;
            }

            bool sessionCreated = await DependencyService.Get<IOpenTokService>().CreateSession(lookup.OpenTokSession, opentoken.Token);
            if (!sessionCreated)
            {
                IsLoading = false;
                LiveMeetingsApp.Error(AppResources.OpenTokSessionError);
                return;
            }

            Meeting = new Meeting();
            Meeting.Title = lookup.Name;
            Meeting.Description = lookup.Description;
            // Start falls back to StartDate when StartTime is unset (MinValue). For example, if
            // StartTime is MinValue, both Date and Start become StartDate in local time.
            Meeting.Date = lookup.StartDate.ToLocalTime();
            if(lookup.StartTime == DateTime.MinValue)
                Meeting.Start = lookup.StartDate.ToLocalTime();
            else
                Meeting.Start = lookup.StartTime.ToLocalTime();
            if(lookup.EndTime != DateTime.MinValue)
                Meeting.End = lookup.EndTime.ToLocalTime();
            // Id is the hash passed in, while the token above was requested with lookup.Hash.
            Meeting.Id = MeetingHash;

            // An ended meeting stops here: the socket connection is closed and change
            // notifications are raised for Meeting and MeetingHasEnded.
            if(MeetingHasEnded)
            {
                DisconnectFromSocketServer();
                OnPropertyChanged("Meeting");
                OnPropertyChanged("MeetingHasEnded");
                IsLoading = false;
                return;
            }

            // Checks the connection up to 10 times, one second apart, so it waits about 10 seconds
            // at most and leaves early once connected.
            for(int i=0; !LiveMeetingsApp.SocketServer.IsConnected() && i<10; i++)
                await Task.Delay(1000);
            
            // Checked again because the loop can end by reaching its count. On success IsLoading
            // stays true after the event is sent.
            if(LiveMeetingsApp.SocketServer.IsConnected())
            {
                ValidateOwnerEvent e = new ValidateOwnerEvent(MeetingHash, InviteHash);
                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, e.ToJObject());
            }
            else
            {
                LiveMeetingsApp.Error(AppResources.LaunchMeetingError);
                IsLoading = false;
            }
        }

        public async Task LookupMeetingForAttendee()
        {
            AnalyticsHelper.JustLog("JoinMeetingAsAttendee");

            IsLoading = true;

            MeetingLookup lookup = await Get<MeetingLookup>(GetMeetingLookupUrl(MeetingHash), "LookupMeetingForAttendee");

            // Set only once the join event is sent. While it stays false, the final block raises
            // change notifications and clears IsLoading.
            bool launchMeetingSelf = false;
            if(!lookup.IsError)
            {
                OpenTokToken opentoken = await GetOpenTokToken(lookup.Hash);
                if(opentoken.IsError)
                {
                    IsLoading = false;
                    LiveMeetingsApp.Error(AppResources.OpenTokTokenError);
                    return;
                }

                bool sessionCreated = await DependencyService.Get<IOpenTokService>().CreateSession(lookup.OpenTokSession, opentoken.Token);
                if (!sessionCreated)
                {
                    IsLoading = false;
                    LiveMeetingsApp.Error(AppResources.OpenTokSessionError);
                    return;
                }

                Meeting = new Meeting();
                Meeting.Title = lookup.Name;
                Meeting.Description = lookup.Description;
                Meeting.Date = lookup.StartDate.ToLocalTime();
                if(lookup.StartTime == DateTime.MinValue)
                    Meeting.Start = lookup.StartDate.ToLocalTime();
                else
                    Meeting.Start = lookup.StartTime.ToLocalTime();
                if(lookup.EndTime != DateTime.MinValue)
                    Meeting.End = lookup.EndTime.ToLocalTime();

                if(MeetingHasEnded)
                {
                    DisconnectFromSocketServer();
                }
                else if(lookup.PrivateMeeting && String.IsNullOrWhiteSpace(InviteHash))
                {
                    MeetingNotFound = true;
                    DisconnectFromSocketServer();
                    NoJoinText = AppResources.JoinPrivateMeetingError;
                }
                else if(!String.IsNullOrWhiteSpace(InviteHash))
                {
                    // A User already loaded without error is reused; otherwise the attendee is
                    // fetched using both hashes.
                    if(User == null || User.IsError)
                    {
                        User = await Get<CreateUser>(GetAttendeeUrl(MeetingHash, InviteHash), "LookupMeetingForAttendee");

                        if(User.IsError)
                        {
                            IsLoading = false;
                            AnalyticsHelper.JustLog("CreateParticipantError", new System.Collections.Generic.Dictionary<string, string> { { "Code", User.Code.ToString() ?? "" }, { "Message", User.Message } });
                            // The error dialog is posted to the main thread because this runs
                            // after awaits.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LiveMeetingsApp.Error(AppResources.CouldNotJoinMeeting);
                            });
                        }
                    }

                    // User is set at this point, either reused or just fetched. A failed fetch
                    // skips the join and falls through to the final block.
                    if(!User.IsError)
                    {
                        launchMeetingSelf = true;
                        // On the attendee path the Id is set only when the join event is about to
                        // be sent.
                        Meeting.Id = MeetingHash;
                        ParticipantJoinEvent e = new ParticipantJoinEvent(MeetingHash, User);
                        LiveMeetingsApp.SocketServer.Emit(EmitType.Send, e.ToJObject());
                    }
                }
            }
            else
            {
                MeetingNotFound = true;
                DisconnectFromSocketServer();
            }

            if(!launchMeetingSelf)
            {
                OnPropertyChanged("Meeting");
                OnPropertyChanged("MeetingHasEnded");
                OnPropertyChanged("MeetingNotEnded");
                IsLoading = false;
            }
        }

        public override void JoinMeeting()
        {
            // Does nothing unless there is a User or this is an owner launch. The owner branch
            // reads Meeting.Me.Name, so Meeting.Me must already be set when this runs.
            if (User != null || LaunchAsOwner)
            {
                if (LaunchAsOwner)
                {
                    AnalyticsHelper.Identify(Meeting.Me.Name, new System.Collections.Generic.Dictionary<string, string>{
                        {"Idiom", Device.Idiom.ToString()},
                        {"OS", Device.RuntimePlatform.ToString()}
                    });
                }
                else
                {
                    AnalyticsHelper.Identify(User.Name, new System.Collections.Generic.Dictionary<string, string>{
                        {"Idiom", Device.Idiom.ToString()},
                        {"OS", Device.RuntimePlatform.ToString()}
                    });
                }
                ((LiveMeetingsApp) Application.Current).JoinMeetingFromJoinPage(Meeting);
            }
        }
    }
}
