/*
 * Shows a contact list in which the user picks who to invite. Selections are kept in the view
 * model's SelectedContacts, and the view model is built from the collection passed in. Tapping a
 * row toggles the contact and then rebuilds the toolbar, so the Done item appears only while at
 * least one contact is selected. Contacts reload each time the page appears, and a search bar
 * narrows the list by name or email.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InviteRecipientsPage : ContentPage
    {
        InviteRecipientsPageViewModel ViewModel;

        public InviteRecipientsPage(ObservableCollection<UserContact> selectedContacts)
        {
            InitializeComponent();
            
            ViewModel = new InviteRecipientsPageViewModel(selectedContacts);
            BindingContext = ViewModel;

            setupDoneAction();

            TitleBar.DoneTapped += (obj, args) =>
            {
                Navigation.PopModalAsync();
            };            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The task is not awaited, so OnAppearing returns before loading finishes; the
            // contacts are loaded again on every appearance.
            loadContacts();
        }

        async Task loadContacts()
        {
            await Task.Delay(150); 
            await ViewModel.LoadContactsAsync();
        }

        private void setupDoneAction()
        {
            // Clearing first stops repeated calls from stacking duplicate Done items.
            ToolbarItems.Clear();

            if (ViewModel.SelectedContacts.Count > 0)
            {
                // Android's Done item gets an icon; other platforms show it as text only.
                if ("Android".Equals(Device.RuntimePlatform))
                {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Done, "ic_done_white_24dp", () =>
                    {
                        OnDoneClicked();
                    }, ToolbarItemOrder.Primary, 0));
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Done, null, () =>
                    {
                        OnDoneClicked();
                    }, ToolbarItemOrder.Primary, 0));
                }
            }
        }

        public void OnDoneClicked()
        {
            Navigation.PopAsync();
        }

        private void ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (!(args.SelectedItem is UserContact contact))
            {
                return;
            }

            // The toggle decides the direction, so a selected contact is removed and an unselected
            // one is added.
            contact.IsSelected = !contact.IsSelected;
            if (contact.IsSelected)
            {
                ViewModel.SelectedContacts.Add(contact);
            }
            else if (ViewModel.SelectedContacts.Contains(contact))
            {
                ViewModel.SelectedContacts.Remove(contact);
            }

            ((ListView)sender).SelectedItem = null;
            // SelectedItem was reset to null just above so the same row can be tapped again. That
            // reset raises this handler with a null item, which the type check at the top ignores.
            setupDoneAction();
        }

        public void FilterContacts(object sender, EventArgs args)
        {
            if (sender != null && sender is SearchBar)
            {
                string filter = ((SearchBar)sender).Text;
                // An empty or whitespace-only filter restores the full list.
                if (string.IsNullOrWhiteSpace(filter))
                {
                    ListContact.ItemsSource = ViewModel.Contacts;
                }
                else
                {
                    // The match ignores case and skips null fields. For example, a filter of "AN"
                    // matches a contact whose name is "Dan".
                    ListContact.ItemsSource = ViewModel.Contacts.Where(x =>
                            (x.Name != null && x.Name.ToLower().Contains(filter.ToLower())) ||
                            (x.Email != null && x.Email.ToLower().Contains(filter.ToLower()))
                    );
                }
            }
        }

        void OnCancelTapped(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
    }
}
