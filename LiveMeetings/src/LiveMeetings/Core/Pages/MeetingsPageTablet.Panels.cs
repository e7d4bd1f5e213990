/*
 * Handles the tablet meeting page's presenter video, screen layout, toolbar and side panels,
 * forwarding most user actions to the page's ViewModel. When the presenter changes, the
 * presenter's device starts its local HostStream and announces it, while other devices stop any
 * local stream and restart the HostVideo player. The side-panel toggles share one SideColumn and a
 * set of ViewModel "Showing" flags. Opening a panel hides the first other panel it finds still
 * open; it only animates the column and waits when no panel was open. The orientation handlers
 * size that same column from those flags, and the invite handlers switch between a typed form and
 * a contact picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using BribeRa.Mobile.Helpers.Pages;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages {
    public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage {
        /// <summary>
        /// Does nothing when the owner is also the presenter. Otherwise the presenter's device
        /// stops the HostVideo player and starts its own HostStream, and every other device hides
        /// the stream and initialises HostVideo.
        /// </summary>
        private void StartPresenterVideo() {
            //Only start the Host video if the presenter is not the owner.
            //The Owner's video starts when the meeting starts instead of when the presentation starts.
            if (!Equals(ViewModel.OwnerInviteHash, ViewModel.PresenterInviteHash)) {
                ViewModel.ShowPresenterOverlay = false;
                if (ViewModel.IsPresenter) {
                    HostVideo.Stop();
                    HostVideo.IsVisible = false;
                    HostStream.IsVisible = true;
                    HostStream.Start();
                    // Sent only after HostStream.Start, so the events go out once the local stream
                    // is already running.
                    ViewModel.SendPresenterStreamEvents();
                }
                else {
                    HostStream.IsVisible = false;
                    HostVideo.IsVisible = true;
                    HostVideo.Init();
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the one-second delay in the attendee
        /// branch finishes after the caller has already returned.
        /// </summary>
        private async void TogglePresenterVideo() {
            ViewModel.ShowPresenterOverlay = false;

            // The owner keeps its own pod, so only the HostVideo player changes: it is hidden when
            // the owner presents, otherwise shown and restarted.
            if (ViewModel.IsOwner) {
                if (ViewModel.IsPresenter) {
                    HostVideo.Stop();
                    HostVideo.IsVisible = false;
                }
                else {
                    HostVideo.IsVisible = true;
                    // Stop runs before Init, so a player that was already running is reset before
                    // it is initialised again.
                    HostVideo.Stop();
                    HostVideo.Init();
                }
            }
            else {
                // A non-owner who becomes presenter turns off their own pod camera, switches from
                // the HostVideo player to the local HostStream, and starts with mic and video
                // enabled.
                if (ViewModel.IsPresenter) {
                    if (UserPod.IsVisible) {
                        UserPod.Stop();
                        UserPod.IsVisible = false;
                        // Clearing Me.CameraOn keeps the ViewModel's camera state in step with the
                        // pod that was just stopped and hidden.
                        ViewModel.Me.CameraOn = false;
                    }

                    HostVideo.Stop();
                    HostVideo.IsVisible = false;

                    HostStream.IsVisible = true;
                    HostStream.Start();
                    ViewModel.SendPresenterStreamEvents();

                    ViewModel.MicMuted = false;
                    ViewModel.VideoPaused = false;
                }
                else {
                    // The new presenter may still have an attendee pod here, keyed by
                    // Meeting.Data.Presenter. Stopping it and removing it from FlexGrid is queued
                    // on the main thread, while the dictionary entry is removed at once. The
                    // method then pauses for 1000 ms before switching players.
                    if (AttendeePods.ContainsKey(ViewModel.Meeting.Data.Presenter)) {
                        var attendee = AttendeePods[ViewModel.Meeting.Data.Presenter];
                        Device.BeginInvokeOnMainThread(() => {
                            attendee.Stop();
                            FlexGrid.Children.Remove(attendee);
                        });
                        AttendeePods.Remove(ViewModel.Meeting.Data.Presenter);
                        await Task.Delay(1000);
                    }

                    // Stops this device's own HostStream, which may still be running if this
                    // device was the previous presenter.
                    HostStream.Stop();
                    HostStream.IsVisible = false;

                    HostVideo.IsVisible = true;
                    HostVideo.Stop();
                    HostVideo.Init();
                }
            }

            //Whatever the change, reset controls
            ViewModel.ResetCameraControls();
        }

        private void OnStartButtonClicked(object sender, EventArgs args) {
            ViewModel.StartMeeting();
        }

        /// <summary>
        /// Puts PresentationFrame in row 0 and VideoLayout in row 1 spanning two columns, and
        /// places all six side frames in column 1, row 0. SideColumn gets
        /// LandscapeAnimationGridLength stars when any of the six panel flags is set, otherwise
        /// zero width. ConfigureForPortrait repeats every step except that constant, so a layout
        /// change here usually belongs there too.
        /// </summary>
        public override void ConfigureForLandscape() {
            Grid.SetColumn(PresentationFrame, 0);
            Grid.SetColumn(VideoLayout, 0);
            Grid.SetRow(PresentationFrame, 0);
            Grid.SetRow(VideoLayout, 1);
            Grid.SetColumnSpan(PresentationFrame, 1);
            Grid.SetColumnSpan(VideoLayout, 2);
            Grid.SetRowSpan(PresentationFrame, 1);
            Grid.SetRowSpan(VideoLayout, 1);
            if (ViewModel.ChatViewModel.ChatShowing || ViewModel.ParticipantsViewModel.ParticipantsShowing || ViewModel.PresentationsViewModel.PresentationsShowing || ViewModel.WhiteboardPaletteShowing || ViewModel.InvitePeopleViewModel.Showing || ViewModel.AskQuestionViewModel.QuestionsShowing) {
                SideColumn.Width = new GridLength(LandscapeAnimationGridLength, GridUnitType.Star);
            }
            else {
                SideColumn.Width = new GridLength(0, GridUnitType.Star);
            }
            Grid.SetColumn(ChatFrame, 1);
            Grid.SetColumn(ParticipantsFrame, 1);
            Grid.SetColumn(PresentationListFrame, 1);
            Grid.SetColumn(WhiteboardPaletteFrame, 1);
            Grid.SetColumn(QuestionsFrame, 1);
            Grid.SetColumn(InvitePeopleFrame, 1);
            Grid.SetRow(ChatFrame, 0);
            Grid.SetRow(ParticipantsFrame, 0);
            Grid.SetRow(PresentationListFrame, 0);
            Grid.SetRow(WhiteboardPaletteFrame, 0);
            Grid.SetRow(QuestionsFrame, 0);
            Grid.SetRow(InvitePeopleFrame, 0);
            Grid.SetRowSpan(ChatFrame, 1);
            Grid.SetRowSpan(ParticipantsFrame, 1);
            Grid.SetRowSpan(PresentationListFrame, 1);
            Grid.SetRowSpan(WhiteboardPaletteFrame, 1);
            Grid.SetRowSpan(QuestionsFrame, 1);
            Grid.SetRowSpan(InvitePeopleFrame, 1);
            // Every video view is told about the rotation, including each pod in AttendeePods.
            HostStream.OrientationChange();
            HostVideo.OrientationChange();
            UserPod.OrientationChange();
            foreach (var a in AttendeePods) {
                a.Value.OrientationChange();
            }
            if (ViewModel.ShowWhiteboard) {
                Whiteboard.Redraw();
            }
            // The returned Task is not awaited, so the layout method returns before the delayed
            // chat scroll runs.
            scrollChatOnRotation();
        }

        /// <summary>
        /// Same grid placement and refresh steps as ConfigureForLandscape; only the side column
        /// width constant differs.
        /// </summary>
        public override void ConfigureForPortrait() {
            Grid.SetColumn(PresentationFrame, 0);
            Grid.SetColumn(VideoLayout, 0);
            Grid.SetRow(PresentationFrame, 0);
            Grid.SetRow(VideoLayout, 1);
            Grid.SetColumnSpan(PresentationFrame, 1);
            Grid.SetColumnSpan(VideoLayout, 2);
            Grid.SetRowSpan(PresentationFrame, 1);
            Grid.SetRowSpan(VideoLayout, 1);
            if (ViewModel.ChatViewModel.ChatShowing || ViewModel.ParticipantsViewModel.ParticipantsShowing || ViewModel.PresentationsViewModel.PresentationsShowing || ViewModel.WhiteboardPaletteShowing || ViewModel.InvitePeopleViewModel.Showing || ViewModel.AskQuestionViewModel.QuestionsShowing) {
                // Portrait uses PortraitAnimationGridLength, while landscape uses
                // LandscapeAnimationGridLength.
                SideColumn.Width = new GridLength(PortraitAnimationGridLength, GridUnitType.Star);
            }
            else {
                SideColumn.Width = new GridLength(0, GridUnitType.Star);
            }
            Grid.SetColumn(ChatFrame, 1);
            Grid.SetColumn(ParticipantsFrame, 1);
            Grid.SetColumn(PresentationListFrame, 1);
            Grid.SetColumn(WhiteboardPaletteFrame, 1);
            Grid.SetColumn(QuestionsFrame, 1);
            Grid.SetColumn(InvitePeopleFrame, 1);
            Grid.SetRow(ChatFrame, 0);
            Grid.SetRow(ParticipantsFrame, 0);
            Grid.SetRow(PresentationListFrame, 0);
            Grid.SetRow(WhiteboardPaletteFrame, 0);
            Grid.SetRow(QuestionsFrame, 0);
            Grid.SetRow(InvitePeopleFrame, 0);
            Grid.SetRowSpan(ChatFrame, 1);
            Grid.SetRowSpan(ParticipantsFrame, 1);
            Grid.SetRowSpan(PresentationListFrame, 1);
            Grid.SetRowSpan(WhiteboardPaletteFrame, 1);
            Grid.SetRowSpan(QuestionsFrame, 1);
            Grid.SetRowSpan(InvitePeopleFrame, 1);
            HostStream.OrientationChange();
            HostVideo.OrientationChange();
            UserPod.OrientationChange();
            foreach (var a in AttendeePods) {
                a.Value.OrientationChange();
            }
            if (ViewModel.ShowWhiteboard) {
                Whiteboard.Redraw();
            }
            scrollChatOnRotation();
        }

        /// <summary>
        /// Only acts while chat is open. It waits PresentationFadeDuration, then scrolls
        /// ListMessages to the last message. Any exception thrown by ScrollTo is caught and
        /// ignored, so a failed scroll just leaves the list where it was.
        /// </summary>
        private async Task scrollChatOnRotation() {
            if (ViewModel.ChatViewModel.ChatShowing) {
                await Task.Delay(PresentationFadeDuration);
                var lastMsg = ViewModel.ChatViewModel.GetLastMessage();
                try {
                    ListMessages.ScrollTo(lastMsg, ScrollToPosition.End, true);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch each time it is called. The feature buttons appear
        /// only once the meeting has started or for the owner. Presentations, whiteboard and
        /// share-link also depend on their Allow flags. The exit button is always added last. For
        /// example, an attendee before the meeting starts sees only the exit button.
        /// </summary>
        private void setupToolbarItems() {
            ToolbarItems.Clear();

            // Both exit items share the same label and icon and differ only in the confirmation
            // they open; exactly one of them is added below.
            ToolbarItem exitMeetingToolbarItem = new ToolbarItem(AppResources.Exit, "ic_exit_to_app_white_24dp", () => { ConfirmEndMeeting(); }, ToolbarItemOrder.Primary, 0);
            ToolbarItem leaveMeetingToolbarItem = new ToolbarItem(AppResources.Exit, "ic_exit_to_app_white_24dp", () => { ConfirmLeaveMeeting(); }, ToolbarItemOrder.Primary, 0);
            if (!ViewModel.MeetingNotStarted || ViewModel.IsOwner) {
                if (ViewModel.AllowPresentations) {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Presentations, "ic_slideshow_white_24dp", () => { showPresentations(); }, ToolbarItemOrder.Primary, 0));
                }

                ToolbarItems.Add(new ToolbarItem(AppResources.Chat, "ic_chat_white_24dp", () => { showChat(false); }, ToolbarItemOrder.Primary, 0));
                ToolbarItems.Add(new ToolbarItem(AppResources.Participants, "ic_people_white_24dp", () => { showParticipants(false); }, ToolbarItemOrder.Primary, 0));

                if (ViewModel.AllowWhiteboard) {
                    ToolbarItems.Add(new ToolbarItem(AppResources.Whiteboard, "ic_paint_white_24dp", () => { showWhiteboard(); }, ToolbarItemOrder.Primary, 0));
                }

                if (ViewModel.AllowMeetingInvites) {
                    ToolbarItems.Add(new ToolbarItem(AppResources.ShareMeetingLink, "ic_settings_black_24dp", () => { shareMeetingLink(); }, ToolbarItemOrder.Primary, 0));
                }

                ToolbarItems.Add(new ToolbarItem("Questions", "ic_question_white_24dp", () => { showQuestions(false); }, ToolbarItemOrder.Primary, 0));
            }

            // The owner's exit runs ConfirmEndMeeting, while everyone else gets
            // ConfirmLeaveMeeting.
            if (ViewModel.IsOwner) {
                ToolbarItems.Add(exitMeetingToolbarItem);
            }
            else {
                ToolbarItems.Add(leaveMeetingToolbarItem);
            }
        }

        /// <summary>
        /// If the invite panel is already open, this button toggles it closed through
        /// showInvitePeople. Otherwise it offers three actions, matched by comparing the returned
        /// text against the same resource strings. Cancel or a dismissed sheet matches none of
        /// them, so nothing happens.
        /// </summary>
        private async Task shareMeetingLink() {
            if (ViewModel.InvitePeopleViewModel.Showing) {
                showInvitePeople();
            }
            else {
                List<string> options = new List<string>();
                options.Add(AppResources.ChangeBackground);
                options.Add(AppResources.InvitePageTitle);
                options.Add(AppResources.CopyMeetingLink);
                // The sheet is shown from Application.Current.MainPage rather than from this page.
                string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.ShareMeetingLink, AppResources.Cancel, null, options.ToArray());
                if (Equals(action, AppResources.ChangeBackground)) {
                    // UseModalPage decides whether BackgroundPage is pushed modally or onto the
                    // navigation stack; both get the meeting id and the current user.
                    if (ViewModel.UseModalPage) {
                        await Navigation.PushModalAsync(new BackgroundPage(ViewModel.Meeting.Data.Id, ViewModel.Me));
                    }
                    else {
                        await Navigation.PushAsync(new BackgroundPage(ViewModel.Meeting.Data.Id, ViewModel.Me));
                    }
                }
                else if (Equals(action, AppResources.InvitePageTitle)) {
                    showInvitePeople();
                }
                else if (Equals(action, AppResources.CopyMeetingLink)) {
                    // Opens the platform share sheet with the MessageMeetingInProgress text
                    // formatted around MeetingUrl.
                    await Share.RequestAsync(string.Format(AppResources.MessageMeetingInProgress, ViewModel.MeetingUrl));
                }
            }
        }

        /// <summary>
        /// When opening, it first hides the first open panel found, checking whiteboard palette,
        /// chat, participants, presentations, then questions. It only calls AnimateColumn and waits
        /// SideColumnAnimationDuration when none was open, because an open panel means the column
        /// already has width. Closing hides the frame and calls AnimateColumn.
        /// </summary>
        private async Task showInvitePeople() {
            //Toggle this invite people
            ViewModel.InvitePeopleViewModel.Showing = !ViewModel.InvitePeopleViewModel.Showing;

            if (ViewModel.InvitePeopleViewModel.Showing) {
                if (ViewModel.WhiteboardPaletteShowing) {
                    // The chained assignment sets the frame's IsVisible to false and then copies
                    // that false into the ViewModel flag.
                    ViewModel.WhiteboardPaletteShowing = WhiteboardPaletteFrame.IsVisible = false;
                }
                else if (ViewModel.ChatViewModel.ChatShowing) {
                    ViewModel.ChatViewModel.ChatShowing = ChatFrame.IsVisible = false;
                }
                else if (ViewModel.ParticipantsViewModel.ParticipantsShowing) {
                    ViewModel.ParticipantsViewModel.ParticipantsShowing = ParticipantsFrame.IsVisible = false;
                }
                else if (ViewModel.PresentationsViewModel.PresentationsShowing) {
                    ViewModel.PresentationsViewModel.PresentationsShowing = PresentationListFrame.IsVisible = false;
                }
                else if (ViewModel.AskQuestionViewModel.QuestionsShowing) {
                    ViewModel.AskQuestionViewModel.QuestionsShowing = QuestionsFrame.IsVisible = false;
                }
                else {
                    AnimateColumn(SideColumn);
                    await Task.Delay(SideColumnAnimationDuration);
                }

                //Show the invite frame
                InvitePeopleFrame.IsVisible = true;
                //Show the invite form
                InvitePeopleForm.IsVisible = true;
                //Hide the choose people form
                ChoosePeopleForm.IsVisible = false;
                //Hide the send button
                OnInvitePeopleTextChanged(null, null);
            }
            else {
                // The frame is hidden before AnimateColumn runs, so it is not shown while the
                // column changes.
                InvitePeopleFrame.IsVisible = false;
                AnimateColumn(SideColumn);
            }
        }

        /// <summary>
        /// Also called directly with null arguments after form switches, which is fine because
        /// neither argument is used.
        /// </summary>
        private void OnInvitePeopleTextChanged(object sender, EventArgs args) {
            //Determine if all fields are filled in and enable/disable the send button.
            ImageInviteDone.IsVisible = validate();
        }

        /// <summary>
        /// If contacts permission is granted, it switches to the picker and shows the done image
        /// (validate returns true for the picker anyway). ListContact gets its ItemsSource only
        /// after LoadContactsAsync has finished.
        /// </summary>
        private async void OnAddInvitedRecipientsTapped(object sender, EventArgs args) {
            if (await ViewModel.InvitePeopleViewModel.CheckContactsPermission()) {
                InvitePeopleForm.IsVisible = false;
                ChoosePeopleForm.IsVisible = true;
                ImageInviteDone.IsVisible = true;

                // Contacts is bound only after loading completes, so the picker list stays with
                // its previous source until then.
                await ViewModel.InviteRecipientsViewModel.LoadContactsAsync();
                ListContact.ItemsSource = ViewModel.InviteRecipientsViewModel.Contacts;
            }
            else {
                LiveMeetingsApp.Error(AppResources.ContactsPermissionError);
            }
        }
    
        /// <summary>
        /// The done image has two jobs, depending on which form is visible: sending the typed
        /// invites, or returning from the contact picker to the form.
        /// </summary>
        private async void OnInvitesDoneClicked(object sender, EventArgs args) {
            //Check to see which form is displaying.
            if (InvitePeopleForm.IsVisible) {
                //Send all the invites, disable the done image...
                ImageInviteDone.IsVisible = false;
                // The image is hidden before the await, so it cannot be tapped again while the
                // invites are being sent.
                if (!await ViewModel.InvitePeopleViewModel.SendInvites()) {
                    //it will remain hidden when we send the invites.
                    //Everything continues as normal..
                    LiveMeetingsApp.ToastSuccess(AppResources.Success, AppResources.InvitesSucess);
                }
                else {
                    //Re-enable the button so they can try again.
                    ImageInviteDone.IsVisible = true;
                }
            }
            else {
                // Returning from the picker copies the ViewModel's Recipients string into the
                // Recipients entry, re-runs validation to set the done image, then calls
                // UpdateAllowParticipants.
                ChoosePeopleForm.IsVisible = false;
                InvitePeopleForm.IsVisible = true;
                Recipients.Text = ViewModel.InvitePeopleViewModel.Recipients;
                OnInvitePeopleTextChanged(null, null);

                ViewModel.InvitePeopleViewModel.UpdateAllowParticipants();
            }
        }

        /// <summary>
        /// The picker form is always valid. The typed form needs all five fields to be non-blank;
        /// for example, a Subject of only spaces returns false and hides the done image.
        /// </summary>
        private bool validate() {
            if (ChoosePeopleForm.IsVisible) {
                return true;
            }

            if (validateString(YourName.Text) && validateString(YourEmail.Text) && validateString(Recipients.Text) && validateString(Subject.Text) && validateString(Body.Text)) {
                return true;
            }

            return false;
        }

        private bool validateString(string text) {
            if (!string.IsNullOrWhiteSpace(text)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each tap flips the contact's IsSelected and adds or removes it from SelectedContacts.
        /// Setting SelectedItem to null lets the same row be tapped again. It also raises this
        /// event once more with a null item, which the type check at the top returns on.
        /// </summary>
        private void InviteRecipientSelected(object sender, SelectedItemChangedEventArgs args) {
            if (!(args.SelectedItem is UserContact contact)) {
                return;
            }

            contact.IsSelected = !contact.IsSelected;
            if (contact.IsSelected) {
                // Add is not guarded, unlike Remove, which checks Contains first.
                ViewModel.InviteRecipientsViewModel.SelectedContacts.Add(contact);
            }
            else {
                if (ViewModel.InviteRecipientsViewModel.SelectedContacts.Contains(contact)) {
                    ViewModel.InviteRecipientsViewModel.SelectedContacts.Remove(contact);
                }
            }

            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// A blank or whitespace filter restores the full contact list. Otherwise a contact matches
        /// when its Name or Email contains the text, ignoring case, and null fields are skipped.
        /// For example, "ann" matches the name "Joanne". The result is a lazy Where query that the
        /// ListView enumerates.
        /// </summary>
        public void FilterInviteRecipients(object sender, EventArgs args) {
            if (sender != null && sender is SearchBar searchBar) {
                string filter = searchBar.Text;
                if (string.IsNullOrWhiteSpace(filter)) {
                    ListContact.ItemsSource = ViewModel.InviteRecipientsViewModel.Contacts;
                }
                else {
                    ListContact.ItemsSource = ViewModel.InviteRecipientsViewModel.Contacts.Where(x => (x.Name != null && x.Name.ToLower().Contains(filter.ToLower())) || (x.Email != null && x.Email.ToLower().Contains(filter.ToLower())));
                }
            }
        }

        /// <summary>
        /// Uses the same toggle pattern as showInvitePeople, except that the invite panel takes the
        /// place of presentations in the list of panels to close first. The column is animated only
        /// when no other panel was open.
        /// </summary>
        private async Task showPresentations() {
            //Toggle this presentations
            ViewModel.PresentationsViewModel.PresentationsShowing = !ViewModel.PresentationsViewModel.PresentationsShowing;

            if (ViewModel.PresentationsViewModel.PresentationsShowing) {
                //If another frame is showing, close it first and then open the side column for this one.
                if (ViewModel.WhiteboardPaletteShowing) {
                    ViewModel.WhiteboardPaletteShowing = WhiteboardPaletteFrame.IsVisible = false;
                }
                else if (ViewModel.ChatViewModel.ChatShowing) {
                    ViewModel.ChatViewModel.ChatShowing = ChatFrame.IsVisible = false;
                }
                else if (ViewModel.ParticipantsViewModel.ParticipantsShowing) {
                    ViewModel.ParticipantsViewModel.ParticipantsShowing = ParticipantsFrame.IsVisible = false;
                }
                else if (ViewModel.InvitePeopleViewModel.Showing) {
                    ViewModel.InvitePeopleViewModel.Showing = InvitePeopleFrame.IsVisible = false;
                }
                else if (ViewModel.AskQuestionViewModel.QuestionsShowing) {
                    ViewModel.AskQuestionViewModel.QuestionsShowing = QuestionsFrame.IsVisible = false;
                }
                else {
                    AnimateColumn(SideColumn);
                    await Task.Delay(SideColumnAnimationDuration);
                }
                PresentationListFrame.IsVisible = true;
            }
            else {
                PresentationListFrame.IsVisible = false;
                AnimateColumn(SideColumn);
            }
        }

        /// <summary>
        /// Ignores a null selection, which includes the one raised when a selection is cleared.
        /// Otherwise it starts the presentation whose id is item.Id.Id.
        /// </summary>
        private async void OnPresentationSelected(object sender, SelectedItemChangedEventArgs args) {
            if (args.SelectedItem != null) {
                var item = args.SelectedItem as PresentationLookup;
                var presentationId = item.Id.Id;
                await ViewModel.PresentationsViewModel.StartPresentation(presentationId);
            }
        }

        /// <summary>
        /// Lists each language name of the tapped presentation. The chosen name is mapped back by
        /// its index in that list, so if two entries share a name, IndexOf picks the first. Cancel
        /// or a dismissed sheet starts nothing, and StartPresentation is not awaited.
        /// </summary>
        private async void OnLanguageTapped(object sender, EventArgs args) {
            List<string> languages = new List<string>();
            PresentationLookup presentation = (args as TappedEventArgs).Parameter as PresentationLookup;
            foreach (var lang in presentation.Languages) {
                languages.Add(lang.Language);
            }
            var action = await DisplayActionSheet(AppResources.ChooseLanguage, AppResources.Cancel, null, languages.ToArray());
            if (action != null && !AppResources.Cancel.Equals(action)) {
                // The languages list was built in the same order as presentation.Languages, so an
                // index into one selects the matching element of the other.
                string presentationId = presentation.Languages.ElementAt(languages.IndexOf(action)).Id;
                ViewModel.PresentationsViewModel.StartPresentation(presentationId);
            }
        }

        private void OnPreviousSlideTapped(object sender, EventArgs args) {
            ViewModel.PreviousSlide();
        }

        private void OnNextSlideTapped(object sender, EventArgs args) {
            ViewModel.NextSlide();
        }

        private void OnEndPresentationTapped(object sender, EventArgs args) {
            ViewModel.EndPresentation();
        }

        //Participant management
        public void OnParticipantSelected(object sender, SelectedItemChangedEventArgs e) {
            // Tapping a participant row calls MuteParticipant. The selection is then cleared so
            // the same row can be tapped again.
            if (e.SelectedItem is MeetingParticipant participant) {
                ViewModel.ParticipantsViewModel.MuteParticipant(participant);
            }

            ListParticipants.SelectedItem = null;
        }

        /// <summary>
        /// Blocking happens only after the user answers Yes. The participant comes from the tap
        /// gesture's CommandParameter.
        /// </summary>
        private async void OnBlockParticipantTapped(object sender, EventArgs args) {
            if (await DisplayAlert(AppResources.BlockParticipantTitle, AppResources.BlockParticipantMessage, AppResources.Yes, AppResources.No)) {
                var participant = (args as TappedEventArgs).Parameter as MeetingParticipant;
                ViewModel.ParticipantsViewModel.SendParticipantBlockEvent(participant);
            }
        }

        /// <summary>
        /// Targets ParticipantsViewModel.Presenter rather than any tap parameter, after the same
        /// Yes/No confirmation.
        /// </summary>
        private async void OnBlockPresenterTapped(object sender, EventArgs args) {
            if (await DisplayAlert(AppResources.BlockParticipantTitle, AppResources.BlockParticipantMessage, AppResources.Yes, AppResources.No)) {
                ViewModel.ParticipantsViewModel.SendParticipantBlockEvent(ViewModel.ParticipantsViewModel.Presenter);
            }
        }

        /// <summary>
        /// Unlike blocking, making someone presenter sends the event at once, with no confirmation.
        /// </summary>
        private void OnMakePresenterTapped(object sender, EventArgs args) {
            var participant = (args as TappedEventArgs).Parameter as MeetingParticipant;
            ViewModel.ParticipantsViewModel.SendMakePresenterEvent(participant);
        }

        /// <summary>
        /// Forwards the tapped participant to the ViewModel's mic toggle event; no state changes on
        /// the page itself.
        /// </summary>
        private void OnToggleAttendeeMicTapped(object sender, EventArgs args) {
            var participant = (args as TappedEventArgs).Parameter as MeetingParticipant;
            ViewModel.ParticipantsViewModel.SendToggleAttendeeMicEvent(participant);
        }

        /// <summary>
        /// Forwards the tapped participant to the ViewModel's pod toggle event; the page does not
        /// change any pods here.
        /// </summary>
        private void OnToggleAttendeePodTapped(object sender, EventArgs args) {
            var participant = (args as TappedEventArgs).Parameter as MeetingParticipant;
            ViewModel.ParticipantsViewModel.SendToggleAttendeePodEvent(participant);
        }
    }
}
