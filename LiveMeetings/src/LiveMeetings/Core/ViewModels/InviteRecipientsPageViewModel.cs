/*
 * Backs the contact picker. It loads every contact from the platform contact service and lists
 * those marked selected first. It keeps the SelectedContacts collection handed in by the caller,
 * so changes made to it are seen by whoever passed it in. The list and the empty-state label both
 * stay hidden while IsLoading is true.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class InviteRecipientsPageViewModel : LiveMeetingsWebServiceViewModel
    {
        #region MEMBERS

        private readonly IContactService _contactService;

        public ObservableCollection<UserContact> Contacts { get; set; }
        public ObservableCollection<UserContact> SelectedContacts { get; set; }

        /// <summary>
        /// Both flags are computed on each read and their setters ignore values; they are refreshed
        /// by the notifications raised in LoadContactsAsync.
        /// </summary>
        public bool ShowEmptyListLabel { get => !IsLoading && IsEmptyList(); private set {} }
        public bool ShowList { get => !IsLoading && !IsEmptyList(); private set { } }

        #endregion MEMBERS

        public InviteRecipientsPageViewModel(ObservableCollection<UserContact> selectedContacts)
        {
            // Starts in the loading state, so neither the list nor the empty label appears before
            // the first load finishes.
            IsLoading = true;

            Contacts = new ObservableCollection<UserContact>();
            SelectedContacts = selectedContacts;

            _contactService = DependencyService.Get<IContactService>();
        }

        private bool IsEmptyList()
        {
            // A null list counts as not empty.
            return this.Contacts != null && this.Contacts.Count == 0;
        }

        public async Task LoadContactsAsync()
        {
	        var allContacts = await _contactService.All();
	        Contacts.Clear();

	        // Contacts is replaced rather than refilled, so bindings see the new list only through
	        // the Contacts notification below. OrderByDescending on the bool puts selected
	        // contacts first.
	        Contacts = new ObservableCollection<UserContact>(allContacts.OrderByDescending(t => t.IsSelected));
	        IsLoading = false;

	        OnPropertyChanged(nameof(ShowList));
	        OnPropertyChanged(nameof(IsEmptyList));
	        OnPropertyChanged(nameof(ShowEmptyListLabel));
	        OnPropertyChanged(nameof(Contacts));
        }
    }
}
