/*
 * Loads a member's one-off and recurring meetings for a date range from two web service lists,
 * merges them into one start-ordered sequence and publishes it as day groups for a grouped list.
 * Both delete methods go through reloadAfter, which reloads the list with the overlay only when
 * the delete did not fail. CreateLaunchToken runs these steps in order: the launch token from the
 * server, the video token and session, the in-memory Meeting, and the socket connection. On
 * success it returns with IsLoading still true, and JoinMeeting later clears it and raises
 * JoinSelectedMeeting with the Meeting built there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BribeRa.Mobile.WebServices.Models;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    /// <summary>
    /// The meetings of one day, headed by the day's name.
    /// </summary>
    public class MeetingDayGroup : List<MeetingLookup>
    {
        /// <summary>
        /// The list copies the given meetings in their current order; Key is the text the group
        /// header shows.
        /// </summary>
        public MeetingDayGroup(string key, IEnumerable<MeetingLookup> meetings) : base(meetings)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>
    /// The member's meetings within a date range, recurring ones expanded, grouped by day; and the
    /// launch of one of them as its host.
    /// </summary>
    public class MyMeetingsViewModel : AbstractJoinMeetingViewModel
    {
        public event MeetingSelectedHandler JoinSelectedMeeting;

        public DateTime StartRange { get; set; } = DateTime.Today;

        /// <summary>
        /// LoadMeetings asks up to the end of EndRange's day, so by default the window covers 31
        /// calendar days.
        /// </summary>
        public DateTime EndRange { get; set; } = DateTime.Today.AddDays(30);

        private ObservableCollection<MeetingDayGroup> meetingsByDay = new ObservableCollection<MeetingDayGroup>();
        public ObservableCollection<MeetingDayGroup> MeetingsByDay
        {
            get { return meetingsByDay; }
            set
            {
                meetingsByDay = value;
                OnPropertyChanged();
                // EmptyList and ShowList depend on the collection's count, so they are
                // re-announced here; they only update when the whole collection is replaced, which
                // is how LoadMeetings updates it.
                OnPropertyChanged(nameof(EmptyList));
                OnPropertyChanged(nameof(ShowList));
            }
        }

        public bool EmptyList => MeetingsByDay.Count == 0;

        public bool ShowList => !EmptyList;

        /// <summary>
        /// showOverlay shows the loading overlay while the lists are fetched; a pull to refresh has
        /// its own spinner and passes false.
        /// </summary>
        public async Task<WebServiceError> LoadMeetings(bool showOverlay)
        {
            IsLoading = showOverlay;
            var userId = Member.Id;
            // Midnight of StartRange's local day is turned into UTC: with a local offset of +2
            // hours it becomes 22:00 of the previous day, sent as "...T22:00:00Z".
            var start = StartRange.Date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Adding a day makes the end midnight after EndRange, so meetings anywhere on
            // EndRange's own day are included.
            var end = EndRange.Date.AddDays(1).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            var meetings = await GetList<MeetingLookup>(string.Format(WebServices.AllMeetings, userId, start, end), "LoadMeetings");
            // When the one-off list fails, the recurring list is never requested and that error is
            // returned.
            if (meetings.IsError)
            {
                IsLoading = false;
                return meetings;
            }
            var recurrences = await GetList<RecurrenceLookup>(string.Format(WebServices.AllRecurringMeetings, userId, start, end), "LoadRecurringMeetings");
            // IsLoading is cleared before the error check, so both outcomes of the second request
            // leave the overlay off.
            IsLoading = false;
            if (recurrences.IsError)
            {
                return recurrences;
            }

            // Each recurrence is expanded by ToMeetings into MeetingLookup items. OrderBy is
            // stable, so two meetings with the same start keep one-off before recurring.
            var all = meetings.Items
                .Concat(recurrences.Items.SelectMany(recurrence => recurrence.ToMeetings()))
                .OrderBy(meeting => meeting.StartDate);
            // GroupBy keeps groups in the order their first item appears and keeps items in input
            // order, so with the sorted input both the day groups and their rows come out
            // chronologically.
            MeetingsByDay = new ObservableCollection<MeetingDayGroup>(all.GroupBy(meeting => meeting.GroupName).Select(day => new MeetingDayGroup(day.Key, day)));
            // On this path meetings is not an error, so callers read the returned value as
            // success.
            return meetings;
        }

        public async Task<WebServiceError> DeleteMeeting(MeetingLookup meeting)
        {
            var response = await Delete<WebServiceError>(string.Format(WebServices.MeetingDelete, Member.Id, meeting.Hash), "DeleteMeeting");
            return await reloadAfter(response);
        }

        public async Task<WebServiceError> DeleteRecurringMeeting(MeetingLookup meeting)
        {
            // The recurrence is addressed by RecurrenceId, not by the meeting's Hash as
            // DeleteMeeting does.
            var response = await Delete<WebServiceError>(string.Format(WebServices.MeetingRecurrenceDelete, Member.Id, meeting.RecurrenceId), "DeleteRecurringMeeting");
            return await reloadAfter(response);
        }

        private async Task<WebServiceError> reloadAfter(WebServiceError response)
        {
            // A null response is replaced with a new WebServiceError, so callers always get an
            // object back.
            response = response ?? new WebServiceError();
            if (!response.IsError)
            {
                // The reload's own result is discarded; the caller sees only the delete's
                // response.
                await LoadMeetings(true);
            }
            return response;
        }

        public string GetMeetingUrl(MeetingLookup meeting)
        {
            return string.Format(WebServices.MeetingUrl, meeting.Hash);
        }

        /// <summary>
        /// Asks for the owner token of the meeting, then opens the video session and the socket and
        /// validates the owner; the handshake ends in JoinMeeting.
        /// </summary>
        public async Task<LaunchMeetingToken> CreateLaunchToken(MeetingLookup lookup)
        {
            IsLoading = true;
            var launchToken = await Post<LaunchMeetingToken>(string.Format(WebServices.LaunchMeetingToken, Member.Id, lookup.Hash), new KeyValuePair<string, string>[] { }, "CreateLaunchToken");
            if (launchToken.IsError)
            {
                IsLoading = false;
                return launchToken;
            }

            var openTokToken = await GetOpenTokToken(lookup.Hash);
            // CreateSession is only called when the token request succeeded; the message then
            // tells which of the two steps failed, under a locally made code 500.
            if (openTokToken.IsError || !await DependencyService.Get<IOpenTokService>().CreateSession(lookup.OpenTokSession, openTokToken.Token))
            {
                IsLoading = false;
                return new LaunchMeetingToken { Code = 500, Message = openTokToken.IsError ? AppResources.OpenTokTokenError : AppResources.OpenTokSessionError };
            }

            // Kept for JoinMeeting, which hands it to JoinSelectedMeeting subscribers.
            Meeting = new Meeting
            {
                Id = lookup.Hash,
                Title = lookup.Name,
                Description = lookup.Description,
                Date = lookup.StartDate.ToLocalTime(),
                Start = lookup.StartDate.ToLocalTime()
            };
            ConnectToSocketServer(lookup.Hash);
            // Polls once a second, at most ten times, so the launch gives up after about ten
            // seconds without a connection.
            for (int i = 0; !LiveMeetingsApp.SocketServer.IsConnected() && i < 10; i++)
            {
                await Task.Delay(1000);
            }
            if (!LiveMeetingsApp.SocketServer.IsConnected())
            {
                IsLoading = false;
                return new LaunchMeetingToken { Code = 500, Message = AppResources.LaunchMeetingError };
            }
            // Emit only sends; the server's answer comes back through the socket's events, not as
            // this method's result.
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, new ValidateOwnerEvent(lookup.Hash, launchToken.Token).ToJObject());
            return launchToken;
        }

        public override void JoinMeeting()
        {
            // Clears the overlay that CreateLaunchToken left on after a successful launch.
            IsLoading = false;
            JoinSelectedMeeting?.Invoke(this, new MeetingEventArgs { Meeting = Meeting });
        }
    }
}
