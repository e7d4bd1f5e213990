/*
 * Checks where the app lands at launch and when a running activity receives a new intent, and
 * checks how `UrlParser` pulls a meeting code out of each kind of link. `Device.Start` launches
 * the app and returns the activity, optionally with a link. `Device.WaitFor` blocks until the
 * given page is shown. After a link is handled, `LiveMeetingsApp.CurrentMeetingId` is expected to
 * hold the last path segment.
 */
using System.Threading.Tasks;
using Android.Content;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Util;
using Com.BribeRa.LiveMeetings.Core;
using Xunit;

namespace LiveMeetings.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartWithoutLinkShowsLogin()
        {
            Device.Start();
            Device.WaitFor<LoginPage>();
        }

        [Theory]
        [InlineData("tflivemeetings://meetings.app.example/ABC123")]
        [InlineData("https://meetings.app.example/ABC123")]
        public async Task StartWithLinkShowsThatMeetingsJoinPage(string link)
        {
            Device.Start(link);
            Device.WaitFor<JoinMeetingPage>();
            Assert.Equal("ABC123", LiveMeetingsApp.CurrentMeetingId);
        }

        [Fact]
        public async Task NewIntentReloadsToNewMeetingAndBringToFrontWithoutMeetingToLogin()
        {
            var activity = Device.Start();
            Device.WaitFor<LoginPage>();

            // Sending a link as a new intent to an activity already on the login page must move it
            // to that meeting's join page.
            activity.PerformNewIntent(new Intent("https://meetings.app.example/DEF456"));
            Device.WaitFor<JoinMeetingPage>();
            Assert.Equal("DEF456", LiveMeetingsApp.CurrentMeetingId);

            var fresh = Device.Start();
            Device.WaitFor<LoginPage>();
            // An intent with no data, only the brought-to-front flag, carries no meeting, so the
            // app is expected to stay on the login page.
            fresh.PerformNewIntent(new Intent(null, ActivityFlags.BroughtToFront));
            Device.WaitFor<LoginPage>();
        }

        [Fact]
        public async Task UrlParserFindsTheMeetingCodeInEachKindOfLink()
        {
            Assert.Equal("ABC123", UrlParser.ParseUrl("tflivemeetings://meetings.cert.example/ABC123"));
            Assert.Equal("ABC123", UrlParser.ParseUrl("tflivemeetings://ABC123"));
            Assert.Equal("ABC123", UrlParser.ParseUrl("https://portal.example.org/en/login/ABC123"));
            // Launch links are expected to keep everything after the host, so this yields
            // "launch/ABC123/TOKEN" rather than just the code.
            Assert.Equal("launch/ABC123/TOKEN", UrlParser.ParseUrl("https://meetings.app.example/launch/ABC123/TOKEN"));
            // A null link gives an empty string rather than null.
            Assert.Equal("", UrlParser.ParseUrl(null));
            // A bare code with no scheme comes back unchanged.
            Assert.Equal("ABC123", UrlParser.ParseUrl("ABC123"));
        }
    }
}
