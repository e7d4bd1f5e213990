/*
 * Drives joining and launching meetings from end to end, against the HTTP API at Device.Api and
 * the app's socket connection. The HTTP helpers log in the owner account 100123 to create meetings
 * and fetch launch tokens. JoinAsGuest and Join work the join page as a user would. Party.Host and
 * Party.Guest take the other side of the socket, sending events and waiting for the app's. Printed
 * alerts and toasts are only compared after a Device.LineCount mark, so that lines from earlier
 * steps cannot satisfy a check.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.Mobile.SocketServer;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    public class JoinTests
    {
        /// <summary>
        /// Opens the link, types the name and taps Join.
        /// </summary>
        public static JoinMeetingPage JoinAsGuest(string link, string name)
        {
            Device.Start(link);
            return Join(name);
        }

        /// <summary>
        /// On the join page shown, once the meeting is looked up, types the name and taps Join.
        /// </summary>
        private static JoinMeetingPage Join(string name)
        {
            var page = Device.WaitFor<JoinMeetingPage>();
            var viewModel = (JoinMeetingPageViewModel)page.BindingContext;
            // The name is only typed and Join tapped once the view model holds the looked-up
            // Meeting and the socket reports connected.
            Device.Until(() => viewModel.Meeting != null && LiveMeetingsApp.SocketServer.IsConnected(), "meeting looked up and socket connected");
            page.FindByName<Entry>("EntryParticipantName").Text = name;
            Device.Click(page.FindByName<Button>("ButtonJoin"));
            return page;
        }

        /// <summary>
        /// A launch token for the good account's meeting, as My Meetings' Launch asks for it.
        /// </summary>
        public static string OwnerToken(string hash)
        {
            var client = OwnerClient();
            // Each call logs in again through OwnerClient. The token is read from result.token of
            // the JSON reply, and .Result blocks until the request finishes.
            var owner = client.PostAsync(Device.Api + $"/user/1001/meetings/{hash}/owner", new StringContent("")).Result;
            return (string)JObject.Parse(owner.Content.ReadAsStringAsync().Result)["result"]["token"];
        }

        /// <summary>
        /// A meeting of the good account's, starting now.
        /// </summary>
        public static string NewMeeting()
        {
            // The start date is the current UTC time in a seconds-and-Z format, and isPrivate is
            // false, so the meeting can be joined from a plain link. The returned result.hash is
            // the path segment that the tests put into links.
            var reply = OwnerClient().PostAsync(Device.Api + "/users/1001/meetings", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["name"] = "Test meeting", ["startDate"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["isPrivate"] = "false"
            })).Result;
            return (string)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["result"]["hash"];
        }

        private static HttpClient OwnerClient()
        {
            // Always a new client and a fresh login, which posts the account number and password.
            // The bearer token from result.token is attached to every later request made through
            // it.
            var client = new HttpClient();
            var login = client.PostAsync(Device.Api + "/auth-token", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["accountNumber"] = "100123", ["password"] = "secret"
            })).Result;
            var token = (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["result"]["token"];
            client.DefaultRequestHeaders.Add("authorization", "Bearer " + token);
            return client;
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        public async Task GuestJoinsFromALink(string idiom)
        {
            // The environment value chooses the phone or tablet layout. The finally block clears
            // it, so later tests run with it unset.
            Environment.SetEnvironmentVariable("LIVEMEETINGS_IDIOM", idiom);
            try
            {
                JoinAsGuest("https://meetings.app.example/ABC123", "Pat Guest");
                // A phone shows MeetingsPage and a tablet MeetingsPageTablet. Both are cast to
                // Page so the same checks apply.
                var meeting = idiom == "Phone" ? (Page)Device.WaitFor<MeetingsPage>() : Device.WaitFor<MeetingsPageTablet>();
                var viewModel = (MeetingsPageViewModel)meeting.BindingContext;
                Assert.Equal("Pat Guest", viewModel.Meeting.Me.Name);
                Assert.False(viewModel.IsOwner);
                ((IMeetingsPage)meeting).CleanupMeetingForExit();
                // With sameDevice the app starts again on the stored data. The assert below then
                // shows that the name typed earlier is prefilled on the next join page.
                Device.Start("https://meetings.app.example/" + NewMeeting(), sameDevice: true);
                Assert.Equal("Pat Guest", Device.WaitFor<JoinMeetingPage>().FindByName<Entry>("EntryParticipantName").Text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LIVEMEETINGS_IDIOM", null);
            }
        }

        [Fact]
        public async Task ALinkDuringAMeetingLeavesThatMeetingAndItsEndBehind()
        {
            var first = NewMeeting();
            JoinAsGuest("https://meetings.app.example/" + first, "Lee Reload");
            var me = ((MeetingsPageViewModel)Device.WaitFor<MeetingsPage>().BindingContext).Meeting.Me.Id;
            using var host = Party.Host(first);

            ((Com.BribeRa.LiveMeetings.Droid.MainActivity)Com.BribeRa.LiveMeetings.Droid.MainActivity.Context).PerformNewIntent(new Android.Content.Intent("https://meetings.app.example/" + NewMeeting()));
            Device.WaitFor<JoinMeetingPage>();
            host.WaitFor("participant:leave", e => (string)e["user"]["inviteHash"] == me);
            // Marked before the first meeting is ended. After joining the second meeting,
            // HostEndedMeeting must not have been printed since this mark, so the first meeting's
            // end must not reach the app.
            var since = Device.LineCount;
            host.Send(new EndMeetingEvent(first, host.Me));
            host.WaitFor("meeting:end");
            Join("Lee Reload");
            Device.WaitFor<MeetingsPage>();
            Assert.False(Device.Printed(AppResources.HostEndedMeeting, since));
        }

        [Theory]
        [InlineData("XYZ999", "MeetingNotFound", nameof(AppResources.MeetingNotFound))]
        [InlineData("END000", "MeetingHasEnded", null)]
        [InlineData("PRV789", "MeetingNotFound", nameof(AppResources.JoinPrivateMeetingError))]
        public async Task PagesOtherStatesAndOkLeavesToLogin(string hash, string state, string text)
        {
            Device.Start("https://meetings.app.example/" + hash);
            var page = Device.WaitFor<JoinMeetingPage>();
            var viewModel = (JoinMeetingPageViewModel)page.BindingContext;
            // state names a bool property of the view model, read by reflection, for example
            // MeetingNotFound for the private hash PRV789. The wait lasts until that flag is set
            // and loading has finished.
            var flag = typeof(JoinMeetingPageViewModel).GetProperty(state);
            Device.Until(() => (bool)flag.GetValue(viewModel) && !viewModel.IsLoading, state);
            // A null text, as for the ended meeting END000, skips the check on NoJoinText.
            if (text != null)
            {
                Assert.Equal(AppResources.ResourceManager.GetString(text), viewModel.NoJoinText);
            }
            // Only the Ok button that is visible and sits in a visible parent is clicked, so a
            // hidden button with the same text is passed over.
            Device.Click(Device.Find<Button>(page, b => b.Text == AppResources.Ok && b.IsVisible && ((View)b.Parent).IsVisible));
            Device.WaitFor<LoginPage>();
        }

        [Fact]
        public async Task InviteLinkJoinsAsTheInvitedAttendeeAndABlankNameIsRefused()
        {
            Device.Start("https://meetings.app.example/ABC123");
            var page = Device.WaitFor<JoinMeetingPage>();
            // A name of only spaces must leave Join disabled.
            page.FindByName<Entry>("EntryParticipantName").Text = "  ";
            Assert.False(page.FindByName<Button>("ButtonJoin").IsEnabled);

            // An invite link carries a second segment, and the app opens the meeting as the
            // invited attendee without going through the join page.
            Device.Start("https://meetings.app.example/PRV789/INV001");
            var meeting = Device.WaitFor<MeetingsPage>();
            Assert.Equal("Robin Guest", ((MeetingsPageViewModel)meeting.BindingContext).Meeting.Me.Name);
        }

        [Fact]
        public async Task HostLaunchesFromMyMeetings()
        {
            Device.Start();
            var myMeetings = Device.LogIn();
            var viewModel = (MyMeetingsViewModel)myMeetings.BindingContext;
            // Meetings come grouped by day, so they are flattened to find ABC123.
            Device.Until(() => viewModel.MeetingsByDay.SelectMany(d => d).Any(m => m.Hash == "ABC123"), "listed");
            // Instead of looking for a shown row, a cell is built from the list's ItemTemplate and
            // bound to the meeting. Its Launch button is then clicked directly.
            var cell = (ViewCell)myMeetings.FindByName<ListView>("ListMeetings").ItemTemplate.CreateContent();
            cell.BindingContext = viewModel.MeetingsByDay.SelectMany(d => d).First(m => m.Hash == "ABC123");
            Device.Click(Device.Find<Button>(cell.View, b => b.Text == AppResources.Launch));
            var meeting = Device.WaitFor<MeetingsPage>();
            Assert.True(((MeetingsPageViewModel)meeting.BindingContext).IsOwner);
        }

        [Fact]
        public async Task HostLaunchesFromALaunchLink()
        {
            Device.Start("tflivemeetings://meetings.app.example/launch/DEF456/" + OwnerToken("DEF456"));
            var meeting = Device.WaitFor<MeetingsPage>();
            var viewModel = (MeetingsPageViewModel)meeting.BindingContext;
            Assert.True(viewModel.IsOwner);
            Assert.Equal("Dana Host", viewModel.Meeting.Me.Name);

            var since = Device.LineCount;
            // The same launch path without its token must land on the join page and print the
            // alert in the form title, then a bar, then message.
            Device.Start("tflivemeetings://meetings.app.example/launch/DEF456");
            Device.WaitFor<JoinMeetingPage>();
            Device.Until(() => Device.Printed("ALERT: " + AppResources.Error + " | " + AppResources.LaunchMeetingError, since), "a launch without its token refused");
        }

        [Fact]
        public async Task ADroppedConnectionToastsAndTheMeetingIsSubscribedAgain()
        {
            var hash = NewMeeting();
            Device.Start("tflivemeetings://meetings.app.example/launch/" + hash + "/" + OwnerToken(hash));
            var viewModel = (MeetingsPageViewModel)Device.WaitFor<MeetingsPage>().BindingContext;
            using var guest = Party.Guest(hash, "Kim Reconnect");
            var since = Device.LineCount;
            // This endpoint makes the server drop the socket connections for this meeting. The app
            // must then toast Disconnected, followed by ReconnectSuccess.
            new HttpClient().PostAsync(Device.Api + "/stub/drop-connections/" + hash, new StringContent("")).Wait();
            Device.Until(() => Device.Printed("TOAST Disconnected", since), "disconnected toast");
            Device.Until(() => Device.Printed("TOAST ReconnectSuccess", since), "reconnected toast");
            // Chat is shown first because the chat view model ignores messages received while it
            // is hidden, as MeetingRuleTests shows.
            viewModel.ChatViewModel.ChatShowing = true;
            viewModel.ChatViewModel.AddUserMessage("still here");
            // Both directions are checked after the reconnection. The app's own message must come
            // back marked IsMe, and the guest's must arrive under the guest's Id and not marked as
            // mine.
            Device.Until(() => viewModel.ChatViewModel.Messages.Any(m => m.Text == "still here" && m.IsMe), "chat reaches the room again");
            guest.Send(new ChatEvent(hash, guest.Me, "guest still here"));
            Device.Until(() => viewModel.ChatViewModel.Messages.Any(m => m.Text == "guest still here" && m.Author.Id == guest.Me.Id && !m.IsMe), "the guest's chat under the guest's name");
        }

        [Fact]
        public async Task SocketMessagesWriteTheirEnvelopeAndReadErrors()
        {
            Device.Start();
            Device.WaitFor<LoginPage>();
            // The envelope puts the meeting hash in token and the participant's Id in
            // user.inviteHash. The chat text goes under data.text.
            var message = new ChatEvent("ABC123", new MeetingParticipant { Id = "ME1", Name = "Me" }, "hello").ToJObject();
            Assert.Equal("ABC123", (string)message["token"]);
            Assert.Equal("lm", (string)message["application"]);
            Assert.Equal("popup:chat:new-message", (string)message["eventType"]);
            Assert.Equal("live-meetings", (string)message["deviceDetails"]["application"]);
            Assert.Equal("android", (string)message["deviceDetails"]["os"]);
            Assert.Equal("ME1", (string)message["user"]["inviteHash"]);
            Assert.Equal("hello", (string)message["data"]["text"]);

            // A reply whose error object holds a code must turn into a join event with IsError
            // set. A join event built locally carries no error.
            var reply = new EventResponse(JObject.Parse("{\"eventType\":\"participant:join\",\"error\":{\"code\":\"INVALID_USER\",\"message\":\"No\"}}"));
            Assert.Equal("participant:join", reply.GetEventType());
            var join = reply.GetResponse().ToObject<ParticipantJoinEvent>();
            Assert.True(join.IsError);
            Assert.Equal("INVALID_USER", join.Error.Code);
            Assert.False(new ParticipantJoinEvent("ABC123", new CreateUser { Id = "X" }).IsError);
        }

        [Theory]
        [InlineData(0, "This version of the app is no longer supported. Please update it.")]
        [InlineData(1, null)]
        public async Task HandshakeErrorsShowTheServersMessageOnlyForAnOldApp(int version, string shown)
        {
            Device.Start("https://meetings.app.example/ABC123");
            var page = Device.WaitFor<JoinMeetingPage>();
            var viewModel = (JoinMeetingPageViewModel)page.BindingContext;
            Device.Until(() => viewModel.Meeting != null && LiveMeetingsApp.SocketServer.IsConnected(), "ready");
            // Version 0 stands for an app too old to be served, and only then is the server's own
            // message shown. Otherwise the generic CouldNotJoinMeeting text is expected.
            LiveMeetingsApp.Version = version;
            var since = Device.LineCount;
            // A join for a user who is not invited is sent straight over the socket, so the server
            // answers with an error.
            LiveMeetingsApp.SocketServer.Emit("send", new ParticipantJoinEvent("ABC123", new CreateUser { Id = "NOT-INVITED", Name = "X" }).ToJObject());
            Device.Until(() => Device.Printed("ALERT: " + AppResources.Error, since), "error shown");
            Assert.True(Device.Printed(shown ?? AppResources.CouldNotJoinMeeting, since));
            // The error must also stop the page's loading state.
            Assert.False(viewModel.IsLoading);
        }
    }
}
