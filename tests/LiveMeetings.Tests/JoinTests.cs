using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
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
            var page = Device.WaitFor<JoinMeetingPage>();
            var viewModel = (JoinMeetingPageViewModel)page.BindingContext;
            Device.Until(() => viewModel.Meeting != null && LiveMeetingsApp.SocketServer.IsConnected(), "meeting looked up and socket connected");
            page.FindByName<Entry>("EntryParticipantName").Text = name;
            Device.Click(page.FindByName<Button>("ButtonJoin"));
            return page;
        }

        [Fact]
        public async Task GuestJoinsFromALink()
        {
            JoinAsGuest("https://meetings.app.example/ABC123", "Pat Guest");
            var meeting = Device.WaitFor<MeetingsPage>();
            var viewModel = (MeetingsPageViewModel)meeting.BindingContext;
            Assert.Equal("Pat Guest", viewModel.Meeting.Me.Name);
            Assert.False(viewModel.IsOwner);
        }
    }
}
