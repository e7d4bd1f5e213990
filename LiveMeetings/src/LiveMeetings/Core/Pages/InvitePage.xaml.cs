/*
 * Collects a sender name, sender email, recipients, subject and body for invitations, and binds an
 * InvitePeoplePageViewModel that is either passed in or built from a MeetingLookup or a Meeting.
 * OnTextChanged rebuilds the toolbar so that Done is offered only while all five fields hold
 * non-blank text. Adding recipients checks the contacts permission before opening the picker. Done
 * sends the invites and leaves the page on success, while Back clears the selected contacts first.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Resources;
using System.Xml.Serialization;
using System.Windows;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class InvitePage : ContentPage
    {
        /// <summary>
        /// Assigned by every constructor before it becomes the BindingContext; all handlers below
        /// rely on it.
        /// </summary>
        private InvitePeoplePageViewModel ViewModel;

        public InvitePage(Com.BribeRa.LiveMeetings.Core.ViewModels.InvitePeoplePageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;
        }

        public InvitePage(MeetingLookup meeting) {
            InitializeComponent();
            ViewModel = new InvitePeoplePageViewModel(meeting);
            BindingContext = ViewModel;
        }

        public InvitePage(Com.BribeRa.LiveMeetings.Core.Models.Meeting meeting)
        {
            InitializeComponent();
            ViewModel = new InvitePeoplePageViewModel(meeting);
            BindingContext = ViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Selected contacts are cleared before the default back handling runs.
            ViewModel.ClearContacts();

            return base.OnBackButtonPressed();
        }

        private async void OnAddRecipientsTapped(object sender, EventArgs args)
        {
            if (await ViewModel.CheckContactsPermission())
            {

                // The picker receives the view model's SelectedContacts collection.
                Page selectContactsPage = new InviteRecipientsPage(ViewModel.SelectedContacts);

                if (ViewModel.UseModalPage)
                {
                    await Navigation.PushModalAsync(selectContactsPage);
                }
                else
                {
                    await Navigation.PushAsync(selectContactsPage);
                }
            }
            else {
                LiveMeetingsApp.Error(AppResources.ContactsPermissionError);
            }
        }

        private void setupDoneAction()
        {
            // Clearing first keeps repeated text changes from stacking duplicate Done items, and
            // removes Done once any field turns blank.
            ToolbarItems.Clear();
            if (validate())
            {
                // Only Android passes an icon name; other platforms show a text-only item.
                if ("Android".Equals(Device.RuntimePlatform))
                {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Done, "ic_done_white_24dp", () => OnDoneClicked(), ToolbarItemOrder.Primary));
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Done, null, () => OnDoneClicked(), ToolbarItemOrder.Primary));
                }
            }
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            setupDoneAction();
        }

        private async void OnDoneClicked()
        {
            // A true result means errors occurred, so the page stays open with no success toast.
            bool errors = await ViewModel.SendInvites();

            if (!errors)
            {
                LiveMeetingsApp.ToastSuccess(AppResources.Success, AppResources.InvitesSucess);
                await Navigation.PopAsync();
            }

        }

        private bool validate() {
            // For example, a Subject of only spaces fails validateString, so Done is not shown.
            return validateString(YourName.Text) && validateString(YourEmail.Text) && validateString(Recipients.Text) && validateString(Subject.Text) && validateString(Body.Text);
        }

        private bool validateString(string text) {
            return !string.IsNullOrWhiteSpace(text);
        }
    }
}
