/*
 * Shows the user's meetings through MyMeetingsViewModel and reloads them whenever the date range
 * changes, the list is pulled to refresh, or an add or edit page reports a change. Each row is a
 * MeetingViewCell that gets this page's invite, edit, delete and launch handlers. Each handler
 * reads the row's MeetingLookup from the sender's CommandParameter and then calls the view model.
 * Join requests from the view model are passed on through JoinMeeting. Failed responses are
 * reported through LiveMeetingsApp.Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Theme;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class MyMeetingsPage : ContentPage
    {
        /// <summary>
        /// Raised with this page as sender, carrying the view model's MeetingEventArgs unchanged.
        /// </summary>
        public event MeetingSelectedHandler JoinMeeting;
        MyMeetingsViewModel ViewModel = new MyMeetingsViewModel();

        public MyMeetingsPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            // loadMeetings is async void, so the constructor goes on wiring handlers while the
            // first load may still be running.
            loadMeetings();

            ViewModel.JoinSelectedMeeting += (object sender, MeetingEventArgs args) => 
            {
                JoinMeeting?.Invoke(this, args);
            };

            // The picker's new range is stored on the view model before reloading, so the load
            // uses the chosen dates.
            MeetingRangePicker.DateRangeChanged += (object sender, DateRangeEventArgs args) =>
            {
                ViewModel.StartRange = args.NewStartDate;
                ViewModel.EndRange = args.NewEndDate;
                loadMeetings();
            };

            // Edit, invite and delete cast their sender to MenuItem, while launch casts it to
            // Button.
            ListMeetings.ItemTemplate = new DataTemplate(() => new MeetingViewCell(OnInviteClicked, OnEditClicked, OnDeleteClicked, OnLaunchMeetingClicked));

            setupToolbarItems();

            setupListRefresh();

            setupActionButtons();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void OnMeetingSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops the row staying highlighted, so tapping the same row
            // again changes the selection and raises the event again.
            ListMeetings.SelectedItem = null;
        }

        void setupActionButtons()
        {
            AddMeetingButton.ButtonColor = ThemeHelper.Theme.AccentColor;
            AddMeetingButton.Command = new Command(() => 
            {
                addMeeting();
            });
        }

        async void OnDeleteClicked(object sender, EventArgs args)
        {
            MeetingLookup meeting = ((MenuItem)sender).CommandParameter as MeetingLookup;
            // A nonzero RecurrenceId marks a meeting in a series. Only that case asks for
            // confirmation and deletes the series. A single meeting is deleted at once.
            if (meeting.RecurrenceId != 0)
            {
                if (await DisplayAlert(AppResources.RecurrenceDeleteTitle, AppResources.RecurrenceDeleteMessage, AppResources.Delete, AppResources.Cancel))
                {
                    var response = await ViewModel.DeleteRecurringMeeting(meeting);
                    if (response.IsError)
                    {
                        LiveMeetingsApp.Error(AppResources.DeleteMeetingError);
                    }
                }
            }
            else
            {
                var response = await ViewModel.DeleteMeeting(meeting);
                if (response.IsError)
                {
                    LiveMeetingsApp.Error(AppResources.DeleteMeetingError);
                }
            }
        }

        async void OnInviteClicked(object sender, EventArgs args)
        {
            MeetingLookup meeting = ((MenuItem)sender).CommandParameter as MeetingLookup;
            var actionAction = new List<string> { AppResources.InvitePageTitle, AppResources.CopyMeetingLink };
            // Any result other than the two option labels, such as Cancel, matches neither branch,
            // so nothing happens.
            var result = await Application.Current.MainPage.DisplayActionSheet(AppResources.ShareMeetingLink, AppResources.Cancel, null, actionAction.ToArray());

            if (Equals(result, AppResources.InvitePageTitle))
            {
                await Navigation.PushAsync(new InvitePage(meeting));
            }
            else if (Equals(result, AppResources.CopyMeetingLink))
            {
                // This opens the system share sheet with a message built around the meeting URL,
                // rather than writing to the clipboard directly.
                await Share.RequestAsync(string.Format(AppResources.MessageMeetingNotStarted, ViewModel.GetMeetingUrl(meeting)));
            }
        }

        void OnEditClicked(object sender, EventArgs args)
        {
            AddMeetingPage addMeetingPage = new AddMeetingPage(((MenuItem)sender).CommandParameter as MeetingLookup);
            // The list reloads only when the edit page raises MeetingChanged.
            addMeetingPage.MeetingChanged += async (object s, EventArgs meetingArgs) => await ViewModel.LoadMeetings(true);
            Navigation.PushAsync(addMeetingPage);
        }

        void setupToolbarItems()
        {
            // The toolbar button opens the range picker preset to the current range. The chosen
            // range comes back through DateRangeChanged.
            ToolbarItems.Add(new ToolbarItem(AppResources.Calendar, "ic_date_range_white_24dp", () => showDatePicker(), ToolbarItemOrder.Primary, 0));
        }

        void addMeeting()
        {
            // Passing null opens the page for a new meeting instead of an existing one.
            AddMeetingPage addMeetingPage = new AddMeetingPage(null);
            addMeetingPage.MeetingChanged += async (object sender, EventArgs args) => await ViewModel.LoadMeetings(true);
            Navigation.PushAsync(addMeetingPage);
        }

        void showDatePicker()
        {
            MeetingRangePicker.ShowDialog(ViewModel.StartRange, ViewModel.EndRange);
        }

        async void loadMeetings()
        {
            var response = await ViewModel.LoadMeetings(true);
            if (response.IsError)
            {
                LiveMeetingsApp.Error(response.Message);
            }
        }

        void setupListRefresh()
        {
            ListMeetings.IsRefreshing = false;
            ListMeetings.Refreshing += async (object sender, EventArgs e) =>
            {
                // A pull-to-refresh passes false, unlike every other reload on this page, which
                // passes true.
                var response = await ViewModel.LoadMeetings(false);
                if (response.IsError)
                {
                    LiveMeetingsApp.Error(response.Message);
                }

                // The spinner is cleared after the await whether the load failed or not, so it
                // never stays spinning.
                ListMeetings.IsRefreshing = false;
            };
        }

        public async void OnLaunchMeetingClicked(object sender, EventArgs args)
        {
            // The launch token is requested only after video permission is confirmed. Without
            // permission, only an error is shown.
            var hasVideoPermission = await ViewModel.CheckVideoPermission();
            if (hasVideoPermission)
            {
                MeetingLookup meeting = ((Xamarin.Forms.Button)sender).CommandParameter as MeetingLookup;
                var response = await ViewModel.CreateLaunchToken(meeting);
                if (response.IsError)
                {
                    LiveMeetingsApp.Error(response.Message);
                }
            }
            else
            {
                LiveMeetingsApp.Error(AppResources.VideoPermissionError);
            }
        }
    }
}
