/*
 * Covers logging in and out, keeping the login, session expiry, password reset and the web
 * service's error results, all against the served API. Tests type into the login page's entries
 * and submit through the password entry's Completed. They then wait for the error label, the next
 * page or printed text. Persistence is checked through the SecureStorage and Preferences stubs,
 * whose JSON files outlast a Device.Start with sameDevice. LogInOnServer gets a short-lived token
 * straight from the API so that expiry can be reached within a test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BribeRa.Mobile.WebServices.Models;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task LogInOpensMyMeetings()
        {
            Device.Start();
            Device.LogIn();
            Assert.Equal("100123", LiveMeetingsApp.Member.AccountNumber);
            Assert.IsType<MainPage>(Application.Current.MainPage);
            // The signed-in account number must also become the analytics user Id.
            Assert.Equal("100123", Microsoft.AppCenter.AppCenter.UserId);
        }

        [Theory]
        [InlineData("", "secret", nameof(AppResources.Error_Missing_Invalid))]
        [InlineData("100123", "wrong", null)]
        [InlineData("100456", "secret", nameof(AppResources.NoMonthlySubscription))]
        [InlineData("900789", "secret", nameof(AppResources.NoCharityAccounts))]
        public async Task LogInRefusals(string account, string password, string message)
        {
            Device.Start();
            var login = Device.WaitFor<LoginPage>();
            login.FindByName<Entry>("MemberId").Text = account;
            login.FindByName<Entry>("Password").Text = password;
            ((IEntryController)login.FindByName<Entry>("Password")).SendCompleted();
            // A null message means the expected text is the server's wording for a wrong password
            // rather than a resource string.
            var expected = message == null ? "The account number or password is wrong." : AppResources.ResourceManager.GetString(message);
            var error = login.FindByName<Label>("ErrorTxt");
            Device.Until(() => error.Text == expected, "error shown: " + error.Text);
            // A refused login must leave the login page showing and no member set.
            Assert.Same(login, Host.VisiblePage);
            Assert.Null(LiveMeetingsApp.Member);
        }

        [Fact]
        public async Task KeepMeLoggedInSkipsLoginOnNextStartAndNotKeepingDropsTheToken()
        {
            Device.Start();
            Device.LogIn(keepLoggedIn: true);
            // Keeping the login stores the session token under AuthToken_key. A restart on the
            // same device then opens My Meetings without the login page.
            Assert.NotNull(SecureStorage.GetAsync("AuthToken_key").Result);
            Device.Start(sameDevice: true);
            Device.WaitFor<MyMeetingsPage>();

            // A plain Start again, followed by a login that is not kept, must leave no token
            // stored.
            Device.Start();
            Device.LogIn(keepLoggedIn: false);
            Assert.Null(SecureStorage.GetAsync("AuthToken_key").Result);
        }

        [Fact]
        public async Task LogOutFromTheMenuReturnsToLoginAndForgetsTheToken()
        {
            Device.Start();
            Device.LogIn(keepLoggedIn: true);
            // Menu entry 2 is the log-out item that this test relies on.
            Device.Menu(2);
            Device.WaitFor<LoginPage>();
            Assert.Null(SecureStorage.GetAsync("AuthToken_key").Result);
            Assert.Null(LiveMeetingsApp.Member);
        }

        [Fact]
        public async Task ExpiredSessionLogsOutWithTheSessionTimeoutMessage()
        {
            // The token is made to expire after one second. It is stored as a kept login would
            // store it, and the 1500 ms sleep lets it expire before the app restarts on the same
            // data.
            var token = LogInOnServer("1 second");
            Device.Start();
            Preferences.Set("keeplogedIn_key", true);
            SecureStorage.SetAsync("AuthToken_key", token).Wait();
            Thread.Sleep(1500);
            var since = Device.LineCount;
            Device.Start(sameDevice: true);
            Device.Until(() => Device.Printed(AppResources.SessionTimeout, since), "session timeout shown");
            Device.WaitFor<LoginPage>();
            // Besides the timeout message, the expired token must be removed from storage.
            Assert.Null(SecureStorage.GetAsync("AuthToken_key").Result);
        }

        [Fact]
        public async Task ResetPasswordSendsItForTheMemberAndReturnsToLogin()
        {
            Device.Start();
            var login = Device.WaitFor<LoginPage>();
            login.FindByName<Entry>("MemberId").Text = "100456";
            Device.Click(Device.Find<Button>(login, b => b.Text == AppResources.ForgetPassword));
            var reset = Device.WaitFor<ResetPasswordPage>();
            Assert.Equal("100456", reset.FindByName<Entry>("MemberIdEntry").Text);
            var since = Device.LineCount;
            Device.Click(reset.FindByName<Button>("SendPasswordButton"));
            Device.WaitFor<LoginPage>();
            Assert.True(Device.Printed(AppResources.PasswordSent, since));
            // The served stub keeps a log as a JSON array, and it must contain a password-reset
            // entry for the account that was typed.
            var log = JArray.Parse(new HttpClient().GetStringAsync(Device.Api + "/stub/log").Result);
            Assert.Contains(log, entry => (string)entry["type"] == "password-reset" && (string)entry["accountNumber"] == "100456");
        }

        [Fact]
        public async Task WebServiceRepliesBecomeErrorsTimeoutsAndConnectionFailures()
        {
            Device.Start();
            Device.WaitFor<LoginPage>();
            var viewModel = new LoginPageViewModel();
            var timedOut = false;
            viewModel.SessionTimeout += (sender, args) => timedOut = true;

            // An unknown token comes back as an error carrying the server's message, without
            // Timeout being set.
            var refused = Task.Run(() => viewModel.Get<Member>(Device.Api + "/auth-token/NOSUCHTOKEN")).Result;
            Assert.True(refused.IsError);
            Assert.Equal("Unknown session.", refused.Message);
            Assert.False(refused.Timeout);

            var token = LogInOnServer("1 second");
            Thread.Sleep(1500);
            // An expired token must set Timeout on the result and also raise SessionTimeout on the
            // view model.
            var expired = Task.Run(() => viewModel.Get<Member>(Device.Api + "/auth-token/" + token)).Result;
            Assert.True(expired.Timeout);
            Assert.True(timedOut);

            // Nothing answers on port 9, and the failed connection must be reported as code 500.
            var unreachable = Task.Run(() => viewModel.Get<Member>("http://127.0.0.1:9/auth-token/X")).Result;
            Assert.Equal(500, unreachable.Code);
        }

        private static string LogInOnServer(string timeout)
        {
            var reply = new HttpClient().PostAsync(Device.Api + "/auth-token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["accountNumber"] = "100123", ["password"] = "secret", ["timeout"] = timeout
            })).Result;
            return (string)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["result"]["token"];
        }
    }
}
