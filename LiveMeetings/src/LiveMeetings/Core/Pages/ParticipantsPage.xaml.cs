/*
 * Shows a meeting's participant list and its presenter, and passes taps on the list to a view
 * model that sends meeting events. The constructor binds the view model and subscribes to its
 * presenter updates. It then either sends a refresh event (owner) or loads participants directly,
 * and builds the toolbar. While the page is visible it listens for participant-visibility toggles
 * from the meetings view model: owners get a rebuilt toolbar, and other users are sent back when
 * the list is hidden. Leaving the page clears the view model's participant list and its showing
 * flag.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParticipantsPage : ContentPage
	{
		private readonly ParticipantsPageViewModel ViewModel;

		public ParticipantsPage(ParticipantsPageViewModel viewModel)
		{
			InitializeComponent();
			ViewModel = viewModel;
			BindingContext = ViewModel;

			// The handler hands the label and image updates to the main thread, so the event can
			// be raised from any thread.
			ViewModel.PresenterSet += (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PresenterLabel.Text = args.Presenter;
					GuestLabel.Text = $"({args.GuestCount})";
					BlockPresenterImage.IsVisible = viewModel.AllowBlockPresenter;
				});
			};

			// Owners ask for a refresh through an event; other users load the list through the
			// view model.
			if (ViewModel.IsOwner)
			{
				refreshParticipants();
			}
			else
			{
				loadParticipants();
			}

			setupToolbarItems();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.ParticipantsToggled, visibilityToggled);
			ViewModel.ParticipantsShowing = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.ParticipantsToggled);
            // The list is dropped here; the next constructed page refreshes or reloads it.
            ViewModel.Participants = null;
			ViewModel.ParticipantsShowing = false;
		}

		public async void loadParticipants() {
			await ViewModel.LoadParticipants();
		}

		public void OnParticipantSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem is MeetingParticipant selected)
			{
				ViewModel.MuteParticipant(selected);
			}
			// Resetting the selection clears the highlight, so tapping the same participant again
			// raises the event again.
			ListParticipants.SelectedItem = null;
		}

		private async void OnBlockParticipantTapped(object sender, EventArgs args)
		{
			if (await DisplayAlert(AppResources.BlockParticipantTitle, AppResources.BlockParticipantMessage, AppResources.Yes, AppResources.No))
			{
				// Gives null when the tap carries no MeetingParticipant, and that null is passed
				// on unchanged.
				var participant = (args as TappedEventArgs)?.Parameter as MeetingParticipant;
				ViewModel.SendParticipantBlockEvent(participant);
			}
        }

		private async void OnBlockPresenterTapped(object sender, EventArgs args)
		{
			if (await DisplayAlert(AppResources.BlockParticipantTitle, AppResources.BlockParticipantMessage, AppResources.Yes, AppResources.No))
			{
				ViewModel.SendParticipantBlockEvent(ViewModel.Presenter);
			}
		}

		private void OnMakePresenterTapped(object sender, EventArgs args) {
			var participant = (args as TappedEventArgs)?.Parameter as MeetingParticipant;
			ViewModel.SendMakePresenterEvent(participant);
			Navigation.PopAsync();
		}

		private void OnToggleAttendeeMicTapped(object sender, EventArgs args) {
			var participant = (args as TappedEventArgs)?.Parameter as MeetingParticipant;
			ViewModel.SendToggleAttendeeMicEvent(participant);
		}

		private void OnToggleAttendeePodTapped(object sender, EventArgs args) {
			var participant = (args as TappedEventArgs)?.Parameter as MeetingParticipant;
			ViewModel.SendToggleAttendeePodEvent(participant);
			Navigation.PopAsync();
		}

		private void setupToolbarItems() {
			if (ViewModel.IsOwner) {
				// Clearing first keeps repeated calls from visibilityToggled from adding duplicate
				// items.
				ToolbarItems.Clear();

				ToolbarItems.Add(new ToolbarItem(AppResources.RefreshParticipants, "ic_refresh_white_24dp", () =>
				{
					refreshParticipants();
				}, ToolbarItemOrder.Secondary));

			    // Only the label and icon differ with the current state; both items send the same
			    // toggle event.
			    if (ViewModel.ParticipantsVisible) {
                    ToolbarItems.Add(new ToolbarItem(AppResources.ParticipantsEnable, "ic_visibility_white_24dp", () => {
				        toggleVisibility();
			        }, ToolbarItemOrder.Secondary));
                } else {
                    ToolbarItems.Add(new ToolbarItem(AppResources.ParticipantsDisable, "ic_visibility_off_white_24dp", () => {
				        toggleVisibility();
			        }, ToolbarItemOrder.Secondary));
                }
			}
		}

		private void refreshParticipants() {
			ViewModel.SendRefreshParticipantsEvent();
		}

		private void toggleVisibility() {
			ViewModel.SendVisibilityToggleEvent();
		}

		private void visibilityToggled(object sender) {
			if (ViewModel.IsOwner) {
				Device.BeginInvokeOnMainThread(() => {
					setupToolbarItems();
				});
			} else {
				// A non-owner leaves only when the list becomes hidden; when it becomes visible
				// they stay.
				if (!ViewModel.ParticipantsVisible) {
					leave(sender);
				}
			}
		}

		private void leave(object sender) {
			// Navigation and the toast both run on the main thread.
			Device.BeginInvokeOnMainThread(() => {
				Navigation.PopAsync();
				LiveMeetingsApp.ToastWarning(AppResources.ParticipantsToastTitle, AppResources.ParticipantsViewHostDisabledMessage);
			});
		}
	}
}
