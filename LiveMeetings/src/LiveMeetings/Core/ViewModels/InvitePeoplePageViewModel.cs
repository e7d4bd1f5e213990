/*
 * Drives the invite form for a meeting. It pre-fills the sender from Member when there is one,
 * collects recipients either as typed comma-separated addresses or as contacts picked into
 * SelectedContacts, and posts them as a MeetingInviteParams to the meeting's invite URL.
 * SelectedContacts and the typed text are alternatives: once any contact is selected, Recipients
 * shows their names, AllowRecipients turns false and SendInvites ignores the typed text. Changes
 * to SelectedContacts raise Recipients and AllowRecipients through the handler wired in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using BribeRa.Mobile.WebServices.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class InvitePeoplePageViewModel : LiveMeetingsWebServiceViewModel
    {
	    #region MEMBERS

	    private const int RecipientDisplayCountPhone = 2;
	    private const int RecipientDisplayCountTablet = 6;
	    /// <summary>
	    /// How many contact names Recipients spells out before summarising the rest; the
	    /// constructor raises it to the tablet value on tablets.
	    /// </summary>
	    private int RecipientDisplayCount = RecipientDisplayCountPhone;

        public MeetingLookup Meeting { get; set; }

        public ObservableCollection<UserContact> SelectedContacts { get; set; }

        private bool showing;

        public bool Showing
        {
            get => this.showing;
            set
            {
                this.showing = value;
            }
        }

        private string name;

        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
            }
        }

        private string business;

        public string Business
        {
            get => this.business;
            set
            {
                this.business = value;
            }
        }

        private string email;

        public string Email
        {
            get => this.email;
            set
            {
                this.email = value;
            }
        }

        private string subject;

        public string Subject
        {
            get => this.subject;
            set
            {
                this.subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        private string body;

        public string Body
        {
            get => this.body;
            set
            {
                this.body = value;
                OnPropertyChanged(nameof(Body));
            }
        }

        /// <summary>
        /// Holds only the typed recipient text; Recipients returns it only while no contacts are
        /// selected.
        /// </summary>
        private string recipient = "";

        public string Recipients
        {
            get
            {
            	var recipients = "";
            	if(SelectedContacts.Count > 0)
            	{
            		// Example on a phone (limit 2) with five contacts A to E: the result is "A, B"
            		// followed by AppResources.MoreRecipients formatted with 3.
            		if (SelectedContacts.Count > RecipientDisplayCount)
            		{
            			for (var i = 0; i < RecipientDisplayCount; i++)
            			{
            				if (recipients.Length > 0)
            				{
            					recipients += ", ";
            				}

            				recipients += SelectedContacts.ElementAt(i).Name;
            			}

            			recipients += string.Format(AppResources.MoreRecipients, SelectedContacts.Count - RecipientDisplayCount);
            		}
            		else
            		{
            			foreach (var contact in SelectedContacts)
            			{
            				if (recipients.Length > 0)
            				{
            					recipients += ", ";
            				}

            				recipients += contact.Name;              				
            			}
            		}
            	}
            	else
            	{
		            // The typed text is returned unchanged, so the entry field reads back what was
		            // written.
		            recipients += recipient;
            	}

            	return recipients;
            }
            set
            {
                this.recipient = value;
            }
        }

        /// <summary>
        /// Typed entry is allowed only while no contact has been picked.
        /// </summary>
        public bool AllowRecipients => SelectedContacts.Count == 0;

        /// <summary>
        /// A full Meeting is reduced to a lookup whose Hash is the meeting Id and whose Name is its
        /// Title; no other lookup fields are set here.
        /// </summary>
        public InvitePeoplePageViewModel(Meeting meeting) : this(new MeetingLookup() {Hash = meeting.Id, Name = meeting.Title}) { }

        public InvitePeoplePageViewModel(MeetingLookup meeting)
        {
            Meeting = meeting;
            // Sender fields stay empty when Member is null.
            if (Member != null)
            {
                Name = Member.Name;
                Business = Member.Account.Name;
                Email = Member.Email;
            }

            Subject = String.Format(AppResources.DefaultSubject, meeting.Name);
            SelectedContacts = new ObservableCollection<UserContact>();

            // The handler is attached to this collection instance, so assigning a new collection
            // through the setter later would not carry these notifications.
            SelectedContacts.CollectionChanged += (sender, e) =>
            {
            	OnPropertyChanged(nameof(Recipients));
            	OnPropertyChanged(nameof(AllowRecipients));
            };

            if (Device.Idiom == TargetIdiom.Tablet)
                RecipientDisplayCount = RecipientDisplayCountTablet;
        }
        #endregion
        #region CONTACTS       

        /// <summary>
        /// Returns true at once when contact read access is already granted; otherwise it prompts
        /// and returns true only if the prompt grants it.
        /// </summary>
        public async Task<bool> CheckContactsPermission()
        {
	        if (PermissionStatus.Granted != await Permissions.CheckStatusAsync<Permissions.ContactsRead>())
	        {
		        var status = await Permissions.RequestAsync<Permissions.ContactsRead>();

		        return PermissionStatus.Granted == status;
	        }

	        return true;
        }
        #endregion

        /// <summary>
        /// Returns true when the post failed and false on success, so callers must read it as an
        /// error flag.
        /// </summary>
        public async Task<bool> SendInvites()
        {
            IsLoading = true;

            var contactInfos = new List<MeetingInviteContactParams>();

            if (SelectedContacts.Count == 0)
            {
                if (recipient.Contains(","))
                    foreach (var to in recipient.Split(','))
                        contactInfos.Add(new MeetingInviteContactParams { Email = to.Trim() });
                else
                    contactInfos.Add(new MeetingInviteContactParams { Email = recipient.Trim() });
            }
            else
            {
                // Picked contacts carry both name and email.
                foreach (var contact in SelectedContacts)
                    contactInfos.Add(new MeetingInviteContactParams {Name = contact.Name, Email = contact.Email});
            }

            // The user's subject is wrapped with AppResources.SubmittedSubject. Sender name and
            // email come from the backing fields filled by the constructor or the form.
            var message = new MeetingInviteParams
            {
                Name = name,
                Email = email,
                Contacts = new List<MeetingInviteContactParams>(contactInfos),
                Subject = string.Format(AppResources.SubmittedSubject, Subject),
                Message = Body,
                MeetingId = Meeting.Id,
                MeetingName = Meeting.Name,
                StartDate = Meeting.StartDate,
                UtcOffset = Meeting.UtcOffset
            };

            // A null response is replaced by a new WebServiceError, so the IsError check below
            // always has an object to read.
            var result =
                await PostJson<WebServiceError>(
                    SendMeetingInvitesUrl(Meeting.Hash), message, "SendInvites"
                ) ?? new WebServiceError();

            // Loading is cleared before the outcome is handled, on success and failure alike.
            IsLoading = false;

            if (!result.IsError)
            {
                // On success, the contact service, subject, body and picked contacts are all
                // reset. Clearing SelectedContacts also re-raises Recipients and AllowRecipients
                // through the collection handler.
                ClearContacts();
                Subject = "";
                Body = "";
                SelectedContacts.Clear();
            }
            else
                LiveMeetingsApp.Error(AppResources.InvitesError);

            return result.IsError;
        }

        public void ClearContacts()
        {
	        // The contact service is resolved from the Xamarin.Forms DependencyService on each
	        // call.
	        var contactService = DependencyService.Get<IContactService>();
	        contactService.Clear();
        }

        public void UpdateAllowParticipants()
        {
            // Lets a caller force bindings to re-read AllowRecipients outside the collection's own
            // change notifications.
            OnPropertyChanged(nameof(AllowRecipients));
        }
    }
}
