using System;
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    /// <summary>
    /// The meeting on the phone: the app on one side, a Party on the other.
    /// </summary>
    public class MeetingTests
    {
        private MeetingsPage page;

        private MeetingsPageViewModel ViewModel => (MeetingsPageViewModel)page.BindingContext;

        /// <summary>
        /// The app as a guest of a new meeting that the party hosts and has started.
        /// </summary>
        private Party AsGuest(bool start = true)
        {
            var hash = JoinTests.NewMeeting();
            var host = Party.Host(hash);
            if (start)
            {
                host.Send(new StartMeetingEvent(hash, host.Me));
            }
            JoinTests.JoinAsGuest("https://meetings.app.example/" + hash, "App Guest");
            page = Device.WaitFor<MeetingsPage>();
            return host;
        }

        /// <summary>
        /// The app as the host of a new meeting that the party joins as a guest.
        /// </summary>
        private Party AsHost(bool start = true)
        {
            var hash = JoinTests.NewMeeting();
            Device.Start("tflivemeetings://meetings.app.example/launch/" + hash + "/" + JoinTests.OwnerToken(hash));
            page = Device.WaitFor<MeetingsPage>();
            var guest = Party.Guest(hash, "Party Guest");
            Device.Until(() => ViewModel.ParticipantsViewModel.Participants.Any(p => p.Id == guest.Me.Id), "guest listed");
            if (start)
            {
                Device.Click(Device.Field<Button>(page, "StartButton"));
                guest.WaitFor("meeting:start");
            }
            return guest;
        }

        [Fact]
        public async Task GuestWaitsUntilTheHostStarts()
        {
            using (var host = AsGuest(start: false))
            {
                Assert.True(ViewModel.ShowParticipantWaitingRoom);
                host.Send(new StartMeetingEvent(host.Hash, host.Me));
                Device.Until(() => !ViewModel.ShowParticipantWaitingRoom && ViewModel.MeetingStarted, "meeting started for the guest");
            }
            using (var guest = AsHost(start: false))
            {
                Assert.True(ViewModel.ShowOwnerWaitingRoom);
                Device.Click(Device.Field<Button>(page, "StartButton"));
                guest.WaitFor("meeting:start");
                Device.Until(() => !ViewModel.ShowOwnerWaitingRoom, "host's waiting room closed");
            }
        }

        [Fact]
        public async Task OwnMicAndTheHostsMuteOfAGuestReachTheOtherSide()
        {
            using (var host = AsGuest())
            {
                host.Send(new ToggleCameraEvent(host.Hash, host.Me, ViewModel.Meeting.Me, 1, true));
                Device.Until(() => ViewModel.AllowCameraControls, "camera turned on by the host");
                Device.Tap((View)Device.Field<StackLayout>(page, "ButtonBar").Children[0]);
                host.WaitFor("participant:toggle-mute", e => (string)e["data"]["participant"]["inviteHash"] == ViewModel.Meeting.Me.Id && (bool)e["data"]["newMuteState"]);
            }
            using (var guest = AsHost())
            {
                var me = guest.Me;
                me.CameraOn = true;
                guest.Send(new ToggleCameraEvent(guest.Hash, me, me, 1, true));
                var pods = Device.Field<System.Collections.Generic.Dictionary<string, ParticipantView>>(page, "AttendeePods");
                Device.Until(() => pods.ContainsKey(me.Id), "guest's pod shown");
                pods[me.Id].MuteAction(true);
                guest.WaitFor("participant:toggle-mute", e => (string)e["data"]["participant"]["inviteHash"] == me.Id && (bool)e["data"]["newMuteState"]);
            }
        }

        [Fact]
        public async Task ChatSendsReceivesClearsAndTakesGuestsOutWhenTurnedOff()
        {
            using (var host = AsGuest())
            {
                Device.Tap(Device.Field<ThemeImage>(page, "ImageChat"));
                var chat = Device.WaitFor<ChatPage>();
                chat.FindByName<Entry>("EntryMessage").Text = "Hello host";
                Device.Tap(chat.FindByName<View>("ImageSend"));
                host.WaitFor("popup:chat:new-message", e => (string)e["data"]["message"]["text"] == "Hello host");

                host.Send(new ChatEvent(host.Hash, host.Me, "Hello guest"));
                Device.Until(() => ViewModel.ChatViewModel.Messages.Any(m => m.Text == "Hello guest"), "message received");
                host.Send(new ChatClearEvent(host.Hash, host.Me));
                Device.Until(() => ViewModel.ChatViewModel.Messages.Count == 0, "chat cleared");

                var since = Device.LineCount;
                host.Send(new ChatToggleEvent(host.Hash, host.Me, false));
                Device.WaitFor<MeetingsPage>();
                Assert.True(Device.Printed(AppResources.ChatHostDisabledMessage, since));
                Assert.False(ViewModel.AllowChat);
            }
        }

        [Fact]
        public async Task GuestLeavesAndTheHostEndsTheMeetingForEveryone()
        {
            using (AsGuest())
            {
                Host.AnswerAlert = alert => true;
                Device.Activate(page.ToolbarItems.Single(item => item.Text == AppResources.Exit));
                Device.WaitFor<LoginPage>();
            }
            using (var host = AsGuest())
            {
                host.Send(new EndMeetingEvent(host.Hash, host.Me));
                Device.WaitFor<LoginPage>();
            }
            using (var guest = AsHost())
            {
                Host.AnswerAlert = alert => true;
                Device.Activate(page.ToolbarItems.Single(item => item.Text == AppResources.Exit));
                guest.WaitFor("meeting:end");
            }
        }

        [Fact]
        public async Task LeavingFromTheMenuWorksWhileAPushedPageIsOnTop()
        {
            Device.Start();
            var myMeetings = Device.LogIn();
            var hash = JoinTests.NewMeeting();
            var lookup = new MeetingLookup { Hash = hash, Name = "Menu test", OpenTokSession = "session-" + hash };
            Assert.False(((MyMeetingsViewModel)myMeetings.BindingContext).CreateLaunchToken(lookup).IsFaulted);
            page = Device.WaitFor<MeetingsPage>();
            Device.Tap(Device.Field<ThemeImage>(page, "ImageChat"));
            Device.WaitFor<ChatPage>();
            Host.AnswerAlert = alert => true;
            Device.Menu(0);
            Device.WaitFor<MyMeetingsPage>();
            Assert.Null(LiveMeetingsApp.CurrentMeetingId);
        }
    }
}
