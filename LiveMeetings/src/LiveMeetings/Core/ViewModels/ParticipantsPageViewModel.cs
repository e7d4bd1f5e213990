/*
 * Keeps a meeting's participants in a map keyed by id. From it, LoadParticipants rebuilds a sorted
 * display list on a worker thread, leaving out the presenter, who is held apart in Presenter, and
 * raises PresenterSet with the presenter's name and the list size. RefreshParticipants and
 * UpdateParticipant change the map and then reload. RemoveParticipant edits the map and the
 * current list in place. The Send methods build socket events from Meeting and the local member
 * and emit them through LiveMeetingsApp.SocketServer.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using LiveMeetings.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class PresenterSetEventArg : EventArgs
    {
        public string Presenter { get; set; }
        /// <summary>
        /// Size of the display list, which does not include the presenter.
        /// </summary>
        public int GuestCount { get; set; }

    }
    public class ParticipantsPageViewModel : LiveMeetingsWebServiceViewModel
    {
        Meeting Meeting { get; set; }
        ObservableCollection<MeetingParticipant> participants;
        /// <summary>
        /// Starts as the very dictionary Meeting.Participants holds, so writes through it show up
        /// there until RefreshParticipants swaps in another map.
        /// </summary>
        Dictionary<string, MeetingParticipant> ParticipantsById { get; set; }
        readonly object reloadLock = new object();
        /// <summary>
        /// Counts LoadParticipants calls; each call keeps its own number so only the newest one
        /// publishes its list.
        /// </summary>
        int reloads;
        public MeetingParticipant Presenter { get; set; }
        public MeetingParticipant Me
        {
            get { return Meeting.Me; }
            set { Meeting.Me = value; }
        }
        /// <summary>
        /// Set from outside; SendToggleAttendeePodEvent uses it as the pod for a participant whose
        /// camera is off.
        /// </summary>
        public int NextAvailableAttendeePod { get; set; }
        public ObservableCollection<MeetingParticipant> Participants
        {
            get { return participants; }
            set
            {
                participants = value;
                OnPropertyChanged();
            }
        }
        bool participantsShowing;

        public bool ParticipantsShowing
        {
            get { return participantsShowing; }
            set { participantsShowing = value; }
        }
        public bool IsOwner
        {
            get { return string.Equals(Meeting.Me.Id, Meeting.Data.Owner); }
        }
        public bool ParticipantsVisible
        {
            get
            {
                return (Meeting.Data != null) && Meeting.Data.Modules.Participants.Enabled;
            }
        }
        public bool AllowBlockPresenter
        {
            get
            {
                return IsOwner && !Presenter.Me;
            }
        }
        public event PresenterSetEventHandler PresenterSet;
        public ParticipantsPageViewModel(Meeting meeting)
        {
            Meeting = meeting;
            ParticipantsById = Meeting.Participants;

        }

        /// <summary>
        /// A null map is ignored: the previous map and display list stay in place.
        /// </summary>
        public async Task RefreshParticipants(Dictionary<string, MeetingParticipant> participants)
        {
            AnalyticsHelper.JustLog(nameof(RefreshParticipants));
            ParticipantsById = participants ?? ParticipantsById;
            if (participants != null)
            {
                await LoadParticipants();
            }
        }

        public void SendRefreshParticipantsEvent()
        {
            MeetingCurrentStateEvent meetingCurrentStateEvent = new MeetingCurrentStateEvent(Meeting.Id, Meeting.Me);

            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, meetingCurrentStateEvent.ToJObject());
        }
        public void SendVisibilityToggleEvent()
        {
            // Asks for the opposite of the current ParticipantsVisible; nothing local changes
            // here.
            ParticipantToggleEvent participantToggleEvent = new ParticipantToggleEvent(Meeting.Data.Id, Meeting.Me, !ParticipantsVisible);

            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, participantToggleEvent.ToJObject());
        }
        public void SendParticipantBlockEvent(MeetingParticipant blockee)
        {
            ParticipantBlockEvent participantBlockEvent = new ParticipantBlockEvent(Meeting.Data.Id, Meeting.Me, blockee);

            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, participantBlockEvent.ToJObject());
        }
        public void SendMakePresenterEvent(MeetingParticipant newPresenter)
        {
            // Only the flag on this object is set; Presenter and the display list stay as they are
            // until a later load finds the new presenter in Meeting.Data.
            newPresenter.Presenter = true;
            PresenterChangeEvent presenterChangeEvent = new PresenterChangeEvent(Meeting.Data.Id, Meeting.Me, newPresenter);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, presenterChangeEvent.ToJObject());
        }
        public void SendToggleAttendeeMicEvent(MeetingParticipant participant)
        {
            // UpdateParticipant stores the same object that is flipped below, so the map sees the
            // new Muted value too. Example: Muted false gives muted true, the object is marked
            // muted and the event carries true.
            UpdateParticipant(participant);
            bool muted = !participant.Muted;
            participant.Muted = muted;
            MuteStreamEvent ParticipantMuteEvent = new MuteStreamEvent(Meeting.Id, participant, muted);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, ParticipantMuteEvent.ToJObject());
        }

        public void SendToggleAttendeePodEvent(MeetingParticipant participant)
        {
            // A camera that is on keeps its pod, and one that is off takes the next free pod. The
            // event asks for the opposite of CameraOn, which is not changed here. Example:
            // CameraOn false and NextAvailableAttendeePod 3 set PodNumber 3 and request the camera
            // on at pod 3.
            var attendeePodNumber = participant.CameraOn ? participant.PodNumber : NextAvailableAttendeePod;

            participant.PodNumber = attendeePodNumber;
            UpdateParticipant(participant);
            ToggleCameraEvent ParticipantPodToggleEvent = new ToggleCameraEvent(Meeting.Id, Meeting.Me, participant, attendeePodNumber, !participant.CameraOn);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, ParticipantPodToggleEvent.ToJObject());
        }
        public void UpdateParticipant(MeetingParticipant participant, bool newPresenter = false)
        {

            // Stamps the local member's id and owner and presenter flags onto the participant, as
            // LoadParticipants also does for every entry.
            participant.MeId = Meeting.Me.Id;
            participant.OwnerPrivilege = Meeting.Me.Owner;
            participant.PresenterPrivilege = Meeting.Me.Presenter;
            ParticipantsById[participant.Id] = participant;
            if (newPresenter)
            {
                Presenter = participant;
            }
            // Not awaited: the call returns once the worker task has started, so the display list
            // changes later.
            LoadParticipants();
        }

        public MeetingParticipant ParticipantById(string id)
        {
            MeetingParticipant participant = null;
            // A null, empty or unknown id gives null.
            if (!string.IsNullOrEmpty(id))
            {

                if (ParticipantsById.ContainsKey(id))
                {
                    participant = ParticipantsById[id];
                }
            }
            return participant;
        }

        public void RemoveParticipant(string id)
        {
            AnalyticsHelper.JustLog("RemovingParticipant", new Dictionary<string, string> { { "Id", id } });
            if (ParticipantsById.ContainsKey(id))
            {
                var p = ParticipantsById[id];
                ParticipantsById.Remove(id);

                // The display list exists only after a load, and a load never puts the presenter
                // in it. Removing the presenter's id therefore clears the map entry but leaves
                // Presenter set.
                if (participants != null)
                {
                    participants.Remove(p);
                    OnPropertyChanged(nameof(Participants));
                    if (PresenterSet != null && Presenter != null)
                    {
                        PresenterSet(this, new PresenterSetEventArg {Presenter = Presenter.NameAndDescriptor, GuestCount = Participants.Count });
                    }
                }
            }
        }

        public async Task LoadParticipants()
        {
            AnalyticsHelper.JustLog(nameof(LoadParticipants));
            IsLoading = true;
            // Each reload fills a working list of its own from a copy of the map taken here, so
            // reloads that overlap neither share a list nor read the map while an update writes
            // it; the Participants setter then shows the sorted list.
            var participants = new ObservableCollection<MeetingParticipant>();
            // A null map gives a null copy; the loop is then skipped and an empty list is shown.
            var participantsCopy = ParticipantsById?.Values.ToList();
            // Numbered before the worker starts, so numbers follow call order. Example: calls A
            // and B get 1 and 2; if A reaches the lock after B began, reloads is 2, so A returns
            // without publishing or raising PresenterSet.
            var reload = System.Threading.Interlocked.Increment(ref reloads);
            await Task.Run(() =>
            {

                if ((participantsCopy != null) && (participantsCopy.Count > 0))
                {
                    foreach (MeetingParticipant participant in participantsCopy)
                    {
                        participant.MeId = Me.Id;
                        participant.OwnerPrivilege = Me.Owner;
                        participant.PresenterPrivilege = Me.Presenter;
                        // The participant whose Id matches Meeting.Data.Presenter becomes
                        // Presenter and stays out of the list; when none matches, Presenter keeps
                        // its earlier value.
                        if (string.Equals(participant.Id, Meeting.Data.Presenter))
                        {
                            Presenter = participant;

                        }
                        else
                        {
                            participants.Add(participant);
                        }


                    }



                }
                // Sort order: the local member first, then owners, then the participant type's own
                // ordering. The setter raises PropertyChanged from the worker thread. A reload that
                // a newer one has overtaken shows nothing, so the list from the newest copy stays.
                lock (reloadLock)
                {
                    if (reload != reloads)
                    {
                        return;
                    }
                    Participants = new ObservableCollection<MeetingParticipant>
                       (participants.OrderByDescending(p=>p.Me)
                       .ThenByDescending(p => p.Owner)
                       .ThenBy(p=>p).ToList<MeetingParticipant>());
                }
                // Raised on the worker thread, outside the lock.
                if (PresenterSet != null && Presenter != null)
                {
                    PresenterSet(this, new PresenterSetEventArg { Presenter = Presenter.NameAndDescriptor, GuestCount = Participants.Count });
                }
            });
            IsLoading = false;
        }

        public void MuteParticipant(MeetingParticipant participant)
        {
            // Only flips the local flag and raises MicIcon on this view model; unlike
            // SendToggleAttendeeMicEvent, nothing is sent.
            participant.Muted = !participant.Muted;
            OnPropertyChanged("MicIcon");

        }


    }
}
