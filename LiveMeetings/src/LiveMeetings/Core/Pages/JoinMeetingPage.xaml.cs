/*
 * Builds the page for joining a meeting from a link string. The constructor parses the string into
 * a meeting hash, an invite hash and an owner flag, hands these to JoinMeetingPageViewModel, binds
 * the page to it and connects to the socket server. A participant name, typed or restored from
 * preferences, gates the Join button. Joining checks video permission and then asks the view model
 * to create the user. Owner links skip the name and launch directly once permission is granted.
 */
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Theme;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LiveMeetings.Constants;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JoinMeetingPage : GradientContentPage
    {
        JoinMeetingPageViewModel ViewModel;
        bool LaunchAsOwner { get; set; }
        string MeetingHash { get; set; }
        string InviteHash { get; set; }

        public JoinMeetingPage(string meetingHashArg)
        {
            InitializeComponent();

            if (!string.IsNullOrWhiteSpace(meetingHashArg))
            {
                global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("JoinMeetingPageInitializing", null);

                PageContainer.IsVisible = true;

                // Must run before the view model is built and the socket connects, because both
                // read the properties it fills.
                ParseMeetingHash(meetingHashArg);

                ViewModel = new JoinMeetingPageViewModel(LaunchAsOwner, MeetingHash, InviteHash);

                StartColor = ThemeHelper.Theme.LoginGradientEnd;
                EndColor = ThemeHelper.Theme.LoginGradientStart;

                BindingContext = ViewModel;

                ViewModel.ConnectToSocketServer(MeetingHash);

                // Keeps Join disabled while the name is empty or only spaces, such as "  ".
                EntryParticipantName.TextChanged += (sender, e) =>
                {
                    ButtonJoin.IsEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Length > 0;
                };

                // Pressing return in the name field takes the same path as the Join button.
                EntryParticipantName.Completed += (sender, e) =>
                {
                    OnJoinClicked(sender, e);
                };


                // The TextChanged handler is already attached here, so restoring a saved name also
                // enables Join.
                if (!string.IsNullOrWhiteSpace(Preferences.Get(PreferenceKeys.JoinMeetingNameKey, "")))
                {
                    EntryParticipantName.Text = Preferences.Get(PreferenceKeys.JoinMeetingNameKey, "");
                }

                // Not awaited, so the constructor logs initialization while the owner permission
                // check may still be running.
                checkPermissionsForOwner();

                global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("JoinMeetingPageInitialized", null);

            }
            else
            {
                global::LiveMeetings.Analytics.AnalyticsHelper.JustLog("JoinMeetingPageNoMeetingIdProvided", null);
            }
        }

        /// <summary>
        /// Does nothing for ordinary links; only a "launch" link sets LaunchAsOwner.
        /// </summary>
        async System.Threading.Tasks.Task checkPermissionsForOwner()
        {
            if (LaunchAsOwner)
            {
                if (await ViewModel.CheckVideoPermission())
                {
                    ViewModel.LaunchMeetingAsOwner();
                }
                else
                {
                    LiveMeetingsApp.Error(AppResources.VideoPermissionError);
                }
            }
        }

        /// <summary>
        /// Assumes Application.Current is a LiveMeetingsApp; the cast throws otherwise.
        /// </summary>
        void OnOkClicked(object sender, EventArgs e)
        {
            ((LiveMeetingsApp)Application.Current).LeaveMeetingFromJoinPage();
        }

        async void OnJoinClicked(object sender, EventArgs e)
        {
            // Permission is checked before the name, so a denied permission shows the error even
            // when the name is blank. With permission granted and a blank name, nothing happens.
            if (await ViewModel.CheckVideoPermission())
            {
                if (!string.IsNullOrWhiteSpace(EntryParticipantName.Text))
                {
                    // The name is trimmed, so " Ann " is sent as "Ann".
                    await ViewModel.CreateUser(MeetingHash, EntryParticipantName.Text.Trim());
                }
            }
            else
            {
                LiveMeetingsApp.Error(AppResources.VideoPermissionError);
            }
        }

        void ParseMeetingHash(string meetingHash)
        {
            if (meetingHash.Contains("launch"))
            {
                // The index of "launch" plus 7 skips the word and one separator, so
                // "launch/abc/xyz" yields "abc" and "xyz"; a link that ends at the word or has no
                // second segment leaves the hash empty or the InviteHash null.
                string[] launchUrlSplit = (meetingHash.Substring(Math.Min(meetingHash.IndexOf("launch") + 7, meetingHash.Length))).Split('/');
                LaunchAsOwner = true;
                MeetingHash = launchUrlSplit[0];
                InviteHash = launchUrlSplit.Length > 1 ? launchUrlSplit[1] : null;
            }
            else if (meetingHash != null && meetingHash.Contains("/"))
            {
                // "abc/xyz" gives MeetingHash "abc" and InviteHash "xyz". Segments after the
                // second are ignored, and "abc/" gives an empty InviteHash.
                string[] meetingDataSplit = meetingHash.Split('/');

                MeetingHash = meetingDataSplit[0];
                InviteHash = meetingDataSplit[1];
            }
            else
            {
                // A bare hash such as "abc" is used whole, with no invite.
                MeetingHash = meetingHash;
                InviteHash = null;
            }
        }
    }
}
