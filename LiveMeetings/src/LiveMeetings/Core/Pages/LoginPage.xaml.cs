/*
 * Shows the sign-in screen and reports a successful login through the LoginResult event, which the
 * caller's handler is subscribed to at construction. Each time the page appears, CheckLogin first
 * tries to resume a session from a stored token, but only if the keep-logged-in preference is set.
 * Otherwise the user types credentials, the login button is enabled only while both fields hold
 * text, and the view model performs the login. Success is judged by the view model's Token being
 * set afterwards.
 */
using System;
using System.Collections.Generic;
using BribeRa.Mobile.WebServices.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LiveMeetings.Constants;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public event Action LoginResult;
		private ViewModels.LoginPageViewModel ViewModel = new ViewModels.LoginPageViewModel();

		public LoginPage(Action loginHandler, bool timeout = false)
		{
			InitializeComponent();
			global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("LoginPageInitializing");

			BindingContext = ViewModel;
			// Pre-fills the member field with the last saved login email, or empty on first use.
			ViewModel.Username = Preferences.Get(PreferenceKeys.LoginEmailKey, "");

			LoginResult += loginHandler;

			NavigationPage.SetHasNavigationBar(this, false);
			if (ViewModel.Member != null && ViewModel.Member.IsError)
			{
				global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("LoginPageShowingError", new Dictionary<string, string> { { "Error", ViewModel.Member.Message } });
				ViewModel.ErrorMsg = ViewModel.Member.Message;
			}


			if (timeout)
				LiveMeetingsApp.Message(AppResources.SessionTimeout);

			CopyrightLbl.Text = string.Format(AppResources.Copyright, DateTime.Now.Year);

			// Both handlers enable the button only when both fields are non-empty; the field being
			// edited is checked through NewTextValue, the other through its Text.
			MemberId.TextChanged += (sender, e) => { toggleLogin(e.NewTextValue.Length > 0 && hasPassword()); };
			Password.TextChanged += (sender, e) => { toggleLogin(e.NewTextValue.Length > 0 && hasUsername()); };
			// Pressing return in the password field submits the form just as the button does.
			Password.Completed += (sender, e) =>
			{
				OnLoginButtonClicked(this, null);
			};
			global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("LoginPageInitialized");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			CheckLogin();
		}

		protected override void OnDisappearing()
		{
			// Hides the spinner so a login still in progress doesn't leave it showing when the
			// page returns.
			ActivityIndicator.IsVisible = false;
			base.OnDisappearing();
		}

		private void OnJoinMeetingInfoClicked(object sender, EventArgs args)
		{
			DisplayAlert(AppResources.JoinMeetingTeachTitle, AppResources.JoinMeetingTeachMessage, AppResources.Ok);
		}

		private void KeepMeLoggedInGestureRecognizer(object sender, EventArgs args)
		{
			CheckboxKeepLoggedin.IsChecked = !CheckboxKeepLoggedin.IsChecked;
		}

		private async void OnLoginButtonClicked(object sender, EventArgs e)
		{
			// Whitespace-only input can enable the button but is rejected here.
			if (string.IsNullOrWhiteSpace(MemberId.Text) || string.IsNullOrWhiteSpace(Password.Text))
			{
				ViewModel.ErrorMsg = AppResources.Error_Missing_Invalid;
				return;
			}

			global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("LoginButtonClicked");
			ViewModel.ErrorMsg = "";
			ActivityIndicator.IsVisible = true;
			await ViewModel.Login(MemberId.Text, Password.Text);
			ActivityIndicator.IsVisible = false;
			// A non-null Token after Login is the only success signal; on failure the page stays
			// and any message comes from the view model.
			if (ViewModel.Token != null)
			{
				LoginResult.Invoke();
			}
		}

		private void OnResetPasswordButtonClicked(object sender, EventArgs e)
		{
			global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("ResetPasswordButtonClicked");
			Navigation.PushAsync(new ResetPasswordPage(MemberId.Text));
		}

		private async void CheckLogin()
		{
			global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("CheckingDeviceForCredentials");
			string token = await SecureStorage.GetAsync(PreferenceKeys.AuthTokenKey);
			// Resumes only when the user opted in and a token exists; if the token check returns
			// no member, the form stays for manual login.
			if (Preferences.Get(PreferenceKeys.KeepLoggedInKey, false) && !string.IsNullOrWhiteSpace(token))
			{
				ActivityIndicator.IsVisible = true;
				global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("CheckingExistingAuthToken");
				Member member = await ViewModel.CheckAuthTokenStatus();
				if (member != null)
				{
					LiveMeetingsApp.Member = member;
					LiveMeetingsApp.Token = new AuthToken { Token = token };
					LoginResult.Invoke();
				}
				ActivityIndicator.IsVisible = false;
			}
		}

		private bool hasUsername()
		{
			return MemberId.Text != null && MemberId.Text.Length > 0;
		}

		private bool hasPassword()
		{
			return Password.Text != null && Password.Text.Length > 0;
		}

		private void toggleLogin(bool value)
		{
			LoginBtn.IsEnabled = value;
		}
    }
}
