/*
 * Chat screen that sends typed messages through the view model and dims the send icon while the
 * entry is empty. On iOS it also scrolls the list to the newest message when one is added or the
 * device turns to landscape. While the page is on screen it listens for chat-toggle messages from
 * the meetings view model. Owners get their toolbar rebuilt, and non-owners are sent back with a
 * toast once chat is hidden. ChatShowing is true only between OnAppearing and OnDisappearing, and
 * leave checks it before popping.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : OrientationAwarePage
    {
        private ChatPageViewModel ViewModel;

        public ChatPage(ChatPageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;

            setupToolbarItems();

            // Pressing return reuses the send handler, so the same blank-text check applies to
            // both ways of sending.
            EntryMessage.Completed += (sender, e) =>
            {
                OnSendTapped(ImageSend, new EventArgs());
            };
            EntryMessage.TextChanged += (sender, e) =>
            {
                bool hasText = e.NewTextValue.Length > 0;
                // Opacity changes only when the text goes from empty to non-empty or back. For
                // example, typing "h" into an empty entry sets opacity to 1, while typing "hi"
                // after "h" leaves it alone.
                if (String.IsNullOrEmpty(e.OldTextValue) || String.IsNullOrEmpty(e.NewTextValue)) {
                    ImageSend.Opacity = hasText ? 1 : 0.2;
                }
            };

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // this is to scroll the message into view
                viewModel.Messages.CollectionChanged += (sender, e) =>
                {
                    // The scroll is queued on the main thread and only follows additions, so
                    // removals or a reset leave the scroll position as it is.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (ViewModel.Messages.Count > 0)
                        {
                            if (NotifyCollectionChangedAction.Add.Equals(e.Action))
                            {
                                ListMessages.ScrollTo(ViewModel.GetLastMessage(), ScrollToPosition.End, false);
                            }
                        }
                    });
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Because this pairs with the unsubscribe in OnDisappearing, toggles are handled only
            // while this page is showing.
            MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.ChatToggled,
                (sender) => visibilityToggled(sender));
            ViewModel.ChatShowing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.ChatToggled);
            ViewModel.ChatShowing = false;
        }

        public void OnChatItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right away keeps a tapped row from staying highlighted.
            ListMessages.SelectedItem = null;
        }

        public void OnSendTapped(object sender, EventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(EntryMessage.Text))
            {
                ViewModel.AddUserMessage(EntryMessage.Text);
                // Blank or whitespace-only text is neither sent nor cleared, so it stays in the
                // entry.
                EntryMessage.Text = "";
            }
        }

        public override void ConfigureForLandscape()
        {
            // messages listview
            GridPage.RowDefinitions.Clear();
            GridPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            GridPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            // The entry grid is removed and re-added so it lands in row 1, column 0 of the rows
            // just rebuilt.
            GridPage.Children.Remove(GridEntry);
            GridPage.Children.Add(GridEntry, 0, 1);

            // Only the landscape layout triggers the delayed scroll to the last message.
            scrollListOnRotation();
        }

        public override void ConfigureForPortrait()
        {
            // messages listview
            GridPage.RowDefinitions.Clear();
            GridPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            GridPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GridPage.Children.Remove(GridEntry);
            GridPage.Children.Add(GridEntry, 0, 1);
        }

        private void setupToolbarItems() {
            // owner gets 2 options
            if (ViewModel.IsOwner) {
                // The toolbar is cleared before rebuilding, so repeated calls from
                // visibilityToggled do not stack duplicate items. Non-owners get no items added
                // here.
                ToolbarItems.Clear();
                ToolbarItems.Add(new ToolbarItem(
                    AppResources.ClearChatHistory, "ic_delete_white_24dp",
                    () => confirmDeleteChatHistory(), ToolbarItemOrder.Primary, 0));
                // The second button reflects ChatVisible: the open-eye icon and enable label when
                // visible, the crossed-eye icon and disable label when hidden. Both variants call
                // the same toggle.
                if(ViewModel.ChatVisible) {
                    ToolbarItems.Add(new ToolbarItem(
                        AppResources.ChatEnable, "ic_visibility_white_24dp",
                        () => toggleChatVisibility(), ToolbarItemOrder.Primary, 0));
                } else {
                    ToolbarItems.Add(new ToolbarItem(
                        AppResources.ChatDisable, "ic_visibility_off_white_24dp",
                        () => toggleChatVisibility(), ToolbarItemOrder.Primary, 0));
                }
            }
        }

        private async void confirmDeleteChatHistory()
        {
            // The clear event goes out only when the user picks Yes.
            if (await DisplayAlert(AppResources.ConfirmClearChatTitle,
                    AppResources.ConfirmClearChatMessage, AppResources.Yes, AppResources.No)) {

                ViewModel.SendClearEvent();
            }
        }

        private void toggleChatVisibility()
        {
            ViewModel.SendVisibilityToggleEvent();
        }

        private async void scrollListOnRotation() {
            if (Device.RuntimePlatform.Equals("iOS")) {
                // The scroll waits 500 ms after the layout change and does nothing if there is no
                // last message.
                await Task.Delay(500);
                var message = ViewModel.GetLastMessage();
                if(message != null) {
                    ListMessages.ScrollTo(message, ScrollToPosition.End, true);
                }
            }
        }

        private void visibilityToggled(object sender) {
            // Owners stay on the page and only see the refreshed toolbar. Non-owners leave only
            // when chat is now hidden.
            if(ViewModel.IsOwner) {
                Device.BeginInvokeOnMainThread(() => {
                    setupToolbarItems();
                });
            } else if(!ViewModel.ChatVisible) {
                leave(sender);
            }
        }

        private void leave(object sender) {
            if(ViewModel.ChatShowing) {
                Device.BeginInvokeOnMainThread(() => {
                    // PopAsync is not awaited, so the warning toast is shown right after the pop
                    // starts.
                    Navigation.PopAsync();

                    LiveMeetingsApp.ToastWarning(
                            AppResources.ChatToastTitle, AppResources.ChatHostDisabledMessage);
                });
            }
        }
    }
}
