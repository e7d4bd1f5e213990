/*
 * Runs a login screen: it holds bindable username, password and error text, plus a keep-logged-in
 * flag that is saved to device preferences as soon as it changes. Login posts the credentials to a
 * web service. It refuses accounts without a monthly subscription and account numbers starting
 * with "9". Otherwise it stores the member and token on LiveMeetingsApp, identifies the user to
 * analytics, and then saves or clears the token in secure storage according to the flag.
 * CheckAuthTokenStatus reads that stored token back and asks the service for its member. It
 * returns the member only when the token is accepted and the account has a monthly subscription,
 * and it removes the stored token on every other path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LiveMeetings.Analytics;
using LiveMeetings.Constants;
using Com.BribeRa.LiveMeetings.Core.Resources;
using BribeRa.Mobile.WebServices;
using BribeRa.Mobile.WebServices.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels{

    public class LoginPageViewModel : LiveMeetingsWebServiceViewModel
    {
        private string username;
        private string password;
        private string errorMsg;
        /// <summary>
        /// Seeded from saved preferences so the choice survives restarts; false when nothing was
        /// stored yet.
        /// </summary>
        private bool keepLoggedIn = Preferences.Get(PreferenceKeys.KeepLoggedInKey, false);

        public string Username
        {
            get { return username; }
            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    OnPropertyChanged(nameof(ErrorMsg));
                    // ErrorMsgIsVisible is computed from errorMsg, so bound views must also be
                    // told it may have changed.
                    OnPropertyChanged(nameof(ErrorMsgIsVisible));
                }
            }
        }

        public bool ErrorMsgIsVisible
        {
            // Null, empty or whitespace-only messages count as hidden; any other text shows.
            get { return !string.IsNullOrWhiteSpace(errorMsg); }
        }

        public bool KeepLoggedIn
        {
            get { return keepLoggedIn; }
            set
            {
                if (keepLoggedIn != value)
                {
                    // Persisted before the field changes, because Login reads the preference, not
                    // this field, when deciding whether to save the token.
                    Preferences.Set(PreferenceKeys.KeepLoggedInKey, value);
                    keepLoggedIn = value;
                    OnPropertyChanged(nameof(KeepLoggedIn));
                }
            }
        }

        public LoginPageViewModel()
        {
            // Pre-fills the username saved by the last successful Login; empty on first run.
            Username = Preferences.Get(PreferenceKeys.LoginEmailKey, "");
        }

        /// <summary>
        /// Returns no result: a rejection shows up only through ErrorMsg, and success only through
        /// LiveMeetingsApp.Member and Token being set.
        /// </summary>
        public async Task Login(string username, string passwordArg)
        {
            // The username argument is sent as the account number field.
            var data = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>( "accountNumber", username ),
                new KeyValuePair<string, string>( "password", passwordArg ),
                new KeyValuePair<string, string>( "timeout", "1 month" ) };

            var result = await Post<AuthToken>(WebServices.PostLogin, data, nameof(Login));
            if (!result.IsError)
            {
                // The service accepted the credentials, but without a monthly subscription nothing
                // is stored.
                if (!result.User.Account.HasMonthlySubscription)
                {
                    AnalyticsHelper.JustLog("NoMonthlySubscription");
                    ErrorMsg = AppResources.NoMonthlySubscription;
                }
                else if (result.User.AccountNumber != null && result.User.AccountNumber.StartsWith("9"))
                {
                    // Reached for account numbers such as "9123"; the null check before StartsWith
                    // keeps a missing number from throwing.
                    AnalyticsHelper.JustLog("NoCharityAccounts");
                    ErrorMsg = AppResources.NoCharityAccounts;
                }
                else
                {
                    // Only this branch sets the shared member and token.
                    LiveMeetingsApp.Member = result.User;
                    LiveMeetingsApp.Token = result;

                    // Saves the bound Username property, not the username argument, for the
                    // constructor to pre-fill next time.
                    Preferences.Set(PreferenceKeys.LoginEmailKey, this.Username);

                    // Empty strings replace a null account number so the property dictionary holds
                    // no null values.
                    AnalyticsHelper.Identify(
                        LiveMeetingsApp.Member.AccountNumber,
                        new Dictionary<string, string>() {
                            { "Id", LiveMeetingsApp.Member.Id.ToString() ?? "" },
                            { "AccountNumber", LiveMeetingsApp.Member.AccountNumber ?? "" },
                            { "Idiom", Device.Idiom.ToString() },
                            { "OS", Device.RuntimePlatform } });

                    // The KeepLoggedIn setter keeps this preference in step with the field.
                    if (Preferences.Get(PreferenceKeys.KeepLoggedInKey, false))
                    {
                        AnalyticsHelper.JustLog("SaveAuthToken");
                        try
                        {
                            await SecureStorage.SetAsync(PreferenceKeys.AuthTokenKey, result.Token);
                        }
                        catch (Exception exc)
                        {
                            AnalyticsHelper.Report("SecureStorageError", exc);
                            // Going through the setter also writes false to preferences, so the
                            // next launch doesn't expect a saved token.
                            KeepLoggedIn = false;
                        }
                    }
                    else
                    {
                        // Clears any token from an earlier session so CheckAuthTokenStatus can't
                        // sign in with it.
                        SecureStorage.Remove(PreferenceKeys.AuthTokenKey);
                    }
                    return;
                }
            }
            else
            {
                AnalyticsHelper.JustLog("AuthTokenError", new Dictionary<string, string> {{ "Message", result.Message }} );
                // The service's own message is shown to the user as is.
                ErrorMsg = result.Message;
            }
        }

        /// <summary>
        /// Yields null for a missing or blank token, a rejected token, or an account without a
        /// monthly subscription.
        /// </summary>
        public async Task<Member> CheckAuthTokenStatus()
        {
            AnalyticsHelper.JustLog("CheckingAuthTokenStatus");
            var authToken = await SecureStorage.GetAsync(PreferenceKeys.AuthTokenKey);
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                // The stored token is inserted into the request URL template by String.Format.
                var url = String.Format(WebServices.GetUserViaAuthToken, authToken);
                var member = await Get<Member>(url, nameof(CheckAuthTokenStatus));
                if (!member.IsError)
                {
                    if (!member.Account.HasMonthlySubscription)
                    {
                        AnalyticsHelper.JustLog("NoMonthlySubscription");
                        SecureStorage.Remove(PreferenceKeys.AuthTokenKey);
                        ErrorMsg = AppResources.NoMonthlySubscription;
                    }
                    else
                    {
                        AnalyticsHelper.JustLog("AuthTokenValid");
                        return member;
                    }
                }
                else
                {
                    AnalyticsHelper.JustLog($"AuthTokenInvalid:{member.Message}");
                    SecureStorage.Remove(PreferenceKeys.AuthTokenKey);
                    ErrorMsg = member.Message;
                }
            }
            // Every path that doesn't return a member ends here, including a blank token, so
            // removal also repeats after the branches above.
            AnalyticsHelper.JustLog("AuthTokenInvalid");
            SecureStorage.Remove(PreferenceKeys.AuthTokenKey);
            return null;

        }
    }
}
