/*
 * Exercises the logged-in meetings list: listing by day, scheduling single and weekly meetings,
 * editing, deleting, sharing and inviting, checked against the view model and the stub server. The
 * constructor starts and logs in for every test, and page is the list page that results.
 * WaitForMeeting flattens the MeetingsByDay groups and waits for the first meeting that matches.
 * CellAction builds a cell from the list's template and fires one of its context actions, and
 * ServerLog reads the stub server's request log for the invite checks. The tests rely on seeded
 * meetings with hashes DEF456 and ABC123 and a daily stand-up series.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Net.Http;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using Com.BribeRa.Mobile.Core.Date;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    public class MyMeetingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own start, login and
        /// page.
        /// </summary>
        private readonly MyMeetingsPage page;

        public MyMeetingsTests()
        {
            Device.Start();
            page = Device.LogIn();
        }

        private MyMeetingsViewModel ViewModel => (MyMeetingsViewModel)page.BindingContext;

        private MeetingLookup WaitForMeeting(Func<MeetingLookup, bool> match, string what)
        {
            MeetingLookup found = null;
            // The assignment inside the condition keeps the match; the search runs over all days'
            // meetings in group order.
            Device.Until(() => (found = ViewModel.MeetingsByDay.SelectMany(day => day).FirstOrDefault(match)) != null, what);
            return found;
        }

        /// <summary>
        /// Creates the cell the list would show for the meeting and taps its context action.
        /// </summary>
        private void CellAction(MeetingLookup meeting, string action)
        {
            // The cell is created from the template and bound to the meeting but never attached to
            // the list, so only its context actions are used.
            var cell = (Cell)page.FindByName<ListView>("ListMeetings").ItemTemplate.CreateContent();
            cell.BindingContext = meeting;
            Device.Activate(cell.ContextActions.First(item => item.Text == action));
        }

        private AddMeetingPage Schedule(string name, DateTime day, TimeSpan time)
        {
            // The add button's command is run directly rather than tapped.
            page.FindByName<Button>("AddMeetingButton").Command.Execute(null);
            var add = Device.WaitFor<AddMeetingPage>();
            add.FindByName<DatePicker>("MeetingDate").Date = day;
            add.FindByName<TimePicker>("MeetingTime").Time = time;
            add.FindByName<Entry>("MeetingName").Text = name;
            return add;
        }

        /// <summary>
        /// Schedules a weekly series from day at 9:00 for three more weeks and waits for it.
        /// </summary>
        private string ScheduleWeeklySeries(DateTime day)
        {
            // A random six-character suffix keeps series from different runs apart on the stub
            // server.
            var add = Schedule("Weekly sync " + Guid.NewGuid().ToString("N").Substring(0, 6), day, new TimeSpan(9, 0, 0));
            var name = add.FindByName<Entry>("MeetingName").Text;
            add.FindByName<Switch>("RecurringMeeting").IsToggled = true;
            // Index 2 is the recurrence whose seven-day spacing
            // RecurringMeetingListsEachOccurrenceUntilItsEndDate checks.
            add.FindByName<Picker>("RecurrenceType").SelectedIndex = 2;
            // An end 21 days after the start gives four occurrences: day, +7, +14 and +21.
            add.FindByName<DatePicker>("RecurrenceEndDate").Date = day.AddDays(21);
            Device.Activate(add.ToolbarItems.Single());
            Device.WaitFor<MyMeetingsPage>();
            WaitForMeeting(m => m.Name == name, "series listed");
            return name;
        }

        /// <summary>
        /// Blocks on the request with .Result and parses the whole log as a JSON array.
        /// </summary>
        private static JArray ServerLog() => JArray.Parse(new HttpClient().GetStringAsync(Device.Api + "/stub/log").Result);

        [Fact]
        public async Task ListsMeetingsByDayWithSeriesExpandedRefreshesAndShowsAnEmptyRange()
        {
            WaitForMeeting(m => m.Hash == "DEF456", "meeting listed");
            var standUps = ViewModel.MeetingsByDay.SelectMany(day => day).Where(m => m.Name == "Daily stand-up").ToList();
            Assert.NotEmpty(standUps);
            // The daily stand-up series never lists an occurrence on a Saturday.
            Assert.All(standUps, m => Assert.NotEqual(DayOfWeek.Saturday, m.StartDate.DayOfWeek));
            // Every meeting sits in the group whose key equals its own GroupName.
            Assert.All(ViewModel.MeetingsByDay, day => Assert.All(day, m => Assert.Equal(day.Key, m.GroupName)));
            Assert.True(ViewModel.ShowList);

            var list = page.FindByName<ListView>("ListMeetings");
            ((IListViewController)list).SendRefreshing();
            Device.Until(() => !list.IsRefreshing && ViewModel.ShowList, "refreshed");

            var picker = page.FindByName<DateRangePicker>("MeetingRangePicker");
            var start = picker.FindByName<DatePicker>("StartDatePicker");
            var end = picker.FindByName<DatePicker>("EndDatePicker");
            Device.Activate(page.ToolbarItems.First());
            start.Date = ViewModel.StartRange.AddDays(-10);
            end.Date = ViewModel.StartRange.AddDays(-5);
            // Cancelling discards the edited dates, so reopening the picker shows the view model's
            // current range again.
            Device.Click(picker.FindByName<Button>("ButtonNegative"));
            Device.Activate(page.ToolbarItems.First());
            Assert.Equal(ViewModel.StartRange, start.Date);
            Assert.Equal(ViewModel.EndRange, end.Date);
            Assert.True(picker.IsVisible);
            // A range three years ahead is applied with the positive button and has no meetings,
            // so the empty view is shown.
            start.Date = DateTime.Today.AddYears(3);
            end.Date = DateTime.Today.AddYears(3).AddDays(5);
            Device.Click(picker.FindByName<Button>("ButtonPositive"));
            Device.Until(() => ViewModel.EmptyList, "empty range shown");
        }

        /// <summary>
        /// Runs once in the test run's zone and once in a half-hour zone, where a meeting just
        /// after midnight falls on the previous day if the offset loses its half hour.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("Asia/Kolkata")]
        public async Task ScheduledMeetingAppearsAtThePickedLocalTimeUnderItsDay(string zone)
        {
            var runZone = Environment.GetEnvironmentVariable("TZ");
            // A null zone keeps the run's own TZ; clearing the cache makes TimeZoneInfo.Local
            // reread it.
            Environment.SetEnvironmentVariable("TZ", zone ?? runZone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                var day = DateTime.Today.AddDays(3);
                // At 00:15 an offset that loses its half hour would move the meeting to the
                // previous day.
                var add = Schedule("Planning " + Guid.NewGuid().ToString("N").Substring(0, 6), day, new TimeSpan(0, 15, 0));
                var name = add.FindByName<Entry>("MeetingName").Text;
                Device.Activate(add.ToolbarItems.Single());
                Device.WaitFor<MyMeetingsPage>();
                var meeting = WaitForMeeting(m => m.Name == name, "new meeting listed");
                // The stored start converted back to local time must equal the picked day and
                // time.
                Assert.Equal(day.Add(new TimeSpan(0, 15, 0)), meeting.StartDate.ToLocalTime());
                // The offset is stored in hours, fractional in a half-hour zone, for example 5.5.
                Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(day).TotalHours, meeting.UtcOffset);
                // The group key is the day name followed by month and day, both formatted with the
                // app's culture.
                Assert.Equal(DateUtil.ToDayName(day, AppResources.Culture) + " " + DateUtil.ToMonthNameAndDay(day, AppResources.Culture),
                    ViewModel.MeetingsByDay.Single(group => group.Contains(meeting)).Key);
            }
            finally
            {
                // Restored in finally so a failing run does not leave the next tests in the
                // half-hour zone.
                Environment.SetEnvironmentVariable("TZ", runZone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task RecurringMeetingListsEachOccurrenceUntilItsEndDate()
        {
            var day = DateTime.Today.AddDays(1);
            var name = ScheduleWeeklySeries(day);
            var dates = ViewModel.MeetingsByDay.SelectMany(d => d).Where(m => m.Name == name).Select(m => m.StartDate.ToLocalTime()).ToList();
            // The occurrences must appear in order, one week apart at 9:00, and none after the end
            // date.
            Assert.Equal(Enumerable.Range(0, 4).Select(week => day.AddDays(7 * week).AddHours(9)), dates);
        }

        [Fact]
        public async Task EditChangesTheMeetingOnTheServerAndInTheList()
        {
            var meeting = WaitForMeeting(m => m.Hash == "DEF456", "meeting listed");
            // Kept so the check below shows that renaming leaves the start time unchanged.
            var start = meeting.StartDate;
            CellAction(meeting, AppResources.Edit);
            var edit = Device.WaitFor<AddMeetingPage>();
            Assert.Equal(AppResources.UpdateMeeting, edit.Title);
            var name = "Product training " + Guid.NewGuid().ToString("N").Substring(0, 4);
            edit.FindByName<Entry>("MeetingName").Text = name;
            Device.Activate(edit.ToolbarItems.Single());
            Device.WaitFor<MyMeetingsPage>();
            Assert.Equal(start, WaitForMeeting(m => m.Hash == "DEF456" && m.Name == name, "edit listed").StartDate);
            // The server's copy of the meeting must contain the new name, not just the list.
            Assert.Contains(name, new HttpClient().GetStringAsync(Device.Api + "/meetings/DEF456").Result);
        }

        [Fact]
        public async Task DeleteRemovesAMeetingAndASeriesOnlyAfterConfirming()
        {
            var add = Schedule("Throwaway", DateTime.Today.AddDays(2), new TimeSpan(11, 0, 0));
            Device.Activate(add.ToolbarItems.Single());
            Device.WaitFor<MyMeetingsPage>();
            var single = WaitForMeeting(m => m.Name == "Throwaway", "listed");
            CellAction(single, AppResources.Delete);
            // The single meeting disappears without any confirmation being answered.
            Device.Until(() => !ViewModel.MeetingsByDay.SelectMany(d => d).Any(m => m.Name == "Throwaway"), "deleted");

            var series = ScheduleWeeklySeries(DateTime.Today.AddDays(2));
            var occurrence = WaitForMeeting(m => m.Name == series, "series listed");
            var since = Device.LineCount;
            CellAction(occurrence, AppResources.Delete);
            Device.Until(() => Device.Printed(AppResources.RecurrenceDeleteTitle, since), "confirmation asked");
            // Before AnswerAlert confirms, the series prompt is printed and 300 ms later the
            // series is still listed.
            Host.Run(TimeSpan.FromMilliseconds(300));
            Assert.Contains(ViewModel.MeetingsByDay.SelectMany(d => d), m => m.Name == series);

            Host.AnswerAlert = alert => true;
            CellAction(occurrence, AppResources.Delete);
            // Once the alert is confirmed, every occurrence of the series leaves the list.
            Device.Until(() => !ViewModel.MeetingsByDay.SelectMany(d => d).Any(m => m.Name == series), "series deleted");
        }

        [Fact]
        public async Task ShareSendsTheMeetingLink()
        {
            var meeting = WaitForMeeting(m => m.Hash == "ABC123", "listed");
            Host.AnswerActionSheet = sheet => AppResources.CopyMeetingLink;
            CellAction(meeting, AppResources.Invite);
            // A meeting from the list is shared with the not-started message, unlike the
            // in-progress message used inside a meeting.
            Device.Until(() => Xamarin.Essentials.Share.LastText == string.Format(AppResources.MessageMeetingNotStarted, string.Format(WebServices.MeetingUrl, "ABC123")), "link shared");
        }

        [Fact]
        public async Task InviteByEmailTypedOrPickedFromContacts()
        {
            var meeting = WaitForMeeting(m => m.Hash == "ABC123", "listed");
            Host.AnswerActionSheet = sheet => AppResources.InvitePageTitle;
            CellAction(meeting, AppResources.Invite);
            var invite = Device.WaitFor<InvitePage>();
            invite.FindByName<Entry>("Recipients").Text = "ann@mail.example, bo@mail.example";
            // With an empty body the invite page offers no send item.
            invite.FindByName<Editor>("Body").Text = "";
            Assert.Empty(invite.ToolbarItems);
            invite.FindByName<Editor>("Body").Text = "Please come.";
            Device.Activate(invite.ToolbarItems.Single());
            Device.WaitFor<MyMeetingsPage>();
            // The typed recipients are sent as a two-entry list together with the body text.
            Assert.Contains(ServerLog(), e => (string)e["type"] == "invite" && e["recipients"].Count() == 2 && (string)e["message"] == "Please come.");

            CellAction(meeting, AppResources.Invite);
            invite = Device.WaitFor<InvitePage>();
            Device.Tap(invite.FindByName<View>("AddRecipients"));
            var choose = Device.WaitFor<InviteRecipientsPage>();
            var contacts = choose.FindByName<ListView>("ListContact");
            // The stub provides three contacts; the chosen one is added to the typed recipients.
            Device.Until(() => ((InviteRecipientsPageViewModel)choose.BindingContext).Contacts?.Count() == 3, "contacts loaded");
            contacts.SelectedItem = ((InviteRecipientsPageViewModel)choose.BindingContext).Contacts.First(c => c.Name == "Sam Lopez");
            Device.Activate(choose.ToolbarItems.Single());
            invite = Device.WaitFor<InvitePage>();
            Assert.Contains("Sam Lopez", invite.FindByName<Entry>("Recipients").Text);
            invite.FindByName<Editor>("Body").Text = "Contacts invite";
            Device.Activate(invite.ToolbarItems.Single());
            Device.WaitFor<MyMeetingsPage>();
            // The contact's email address, not just its name, reaches the server as the first
            // recipient.
            Assert.Contains(ServerLog(), e => (string)e["message"] == "Contacts invite" && (string)e["recipients"][0]["email"] == "sam@mail.example");
        }

        [Fact]
        public async Task MenuOpensSettingsWithVersionAndPrivacyPolicyThenMyMeetings()
        {
            // Menu item 1 opens settings, and item 0 below returns to the meetings list.
            Device.Menu(1);
            var settings = Device.WaitFor<SettingsPage>();
            Assert.Equal(string.Format(AppResources.SettingsVersion, "1.0"), ((SettingsPageViewModel)settings.BindingContext).Version);
            Device.Tap(settings.FindByName<View>("PrivacyPolicy"));
            Device.WaitFor<PrivacyPolicyPage>();
            Device.Menu(0);
            Device.WaitFor<MyMeetingsPage>();
        }
    }
}
