/*
 * Keeps one meeting screen in step with the meeting's live state. The constructor takes a Meeting,
 * works out whether the local user is the presenter, builds the child view models, rebuilds the
 * stream slot array into AttendeeStreams, and subscribes to the app-wide socket server. Incoming
 * socket events go to socketServerEventHandler. It updates Meeting.Data, the child view models and
 * AttendeeStreams, raises property-change notifications for bindings, and fires the public events
 * the page uses to drive video pods, slides, the browser, the desktop stream and the whiteboard.
 * Most user actions are sent out as socket events rather than applied locally. RemoveEventHandler
 * must run on the way out, or the instance keeps reacting to socket traffic.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Com.BribeRa.LiveMeetings.Core.Pages;
using System.Linq;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.Mobile;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Com.BribeRa.LiveMeetings.Core.SocketServer;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Xamarin.Forms.Internals;
using Com.BribeRa.LiveMeetings.Core.Controls;
using FFImageLoading.Svg.Forms;
using LiveMeetings.Analytics;
using Com.BribeRa.LiveMeetings.Core.Events;
using Com.BribeRa.Mobile.SocketServer;
using Polly;
using Polly.Wrap;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    /// <summary>
    /// The view model for the meeting page. Apart from the bound properties, its state is the
    /// Meeting it was built with, the AttendeeStreams pod map, the current Presentation and slide
    /// number, and a few overlay and whiteboard flags that the socket handler changes.
    /// </summary>
    public class MeetingsPageViewModel : LiveMeetingsWebServiceViewModel
    {
        /// <summary>
        /// These events are raised to the page. LoadCurrentMedia raises ChangeSlide, ToggleBrowser,
        /// BrowserLocation and ToggleDesktopStream without checking for handlers, so the page
        /// subscribes to them before calling it. Most raise sites in the socket handler do check
        /// first.
        /// </summary>
        public event MeetingStartEventHandler MeetingStart;
        public event StartPresenterStream StartPresenterStream;
        public event ChangeSlideEventHandler ChangeSlide;
        public event TogglePresentationVideoEventHandler ToggleVideoSlide;
        public event ToggleAttendeePodEventHandler ToggleMyCamera;
        public event ToggleAttendeePodEventHandler ToggleAttendeeCamera;
        public event ToggleAttendeeMuteEventHandler ToggleAttendeeMute;
        public event ToggleAttendeePauseEventHandler ToggleAttendeePause;
        public event ToggleStateEventHandler ToggleBrowser;
        public event BrowserLocationEventHandler BrowserLocation;
        public event ToggleStateEventHandler ToggleDesktopStream;
        public event WhiteboardDrawEventHandler DrawOnWhiteboard;
        public event EventHandler PresenterToggled;
        public event ToggleAttendeePodEventHandler BackgroundChanged;

        /// <summary>
        /// Raised by meetingEnded and LeaveThisMeeting, in both cases after the socket handler has
        /// been detached.
        /// </summary>
        public event LeaveMeetingHandler LeaveMeeting;

        /// <summary>
        /// Almost every computed property reads Meeting.Data or Meeting.Me. Replacing Meeting
        /// itself raises no change notification, so bindings are refreshed only by the explicit
        /// OnPropertyChanged calls elsewhere.
        /// </summary>
        public Meeting Meeting { get; set; }
        /// <summary>
        /// Holds a value only while a presentation runs. LoadCurrentMedia and PresentationStart set
        /// it, and PresentationEnd sets it to null. The setter raises nothing, so
        /// ShowPresenterControls is refreshed through the IsPresenter setter on start and by hand
        /// on end.
        /// </summary>
        public MeetingPresentation Presentation { get; set; }
        public ChatPageViewModel ChatViewModel { get; set; }
        public ParticipantsPageViewModel ParticipantsViewModel { get; set; }
        public AskQuestionViewModel AskQuestionViewModel { get; set; }
        public AnswerQuestionViewModel AnswerQuestionViewModel { get; set; }

        public PresentationsPageViewModel PresentationsViewModel { get; set; }
        public InvitePeoplePageViewModel InvitePeopleViewModel { get; set; }
        public InviteRecipientsPageViewModel InviteRecipientsViewModel { get; set; }

        /// <summary>
        /// Pen colour, marker and width for the whiteboard palette. They are kept only for
        /// bindings; each setter raises its own change notification.
        /// </summary>
        private Color whiteboardColor = Color.Blue;
        public Color WhiteboardColor
        {
            get => whiteboardColor;
            set
            {
                whiteboardColor = value;
                OnPropertyChanged("WhiteboardColor");
            }
        }
        private MarkerType whiteboardMarker;
        public MarkerType WhiteboardMarker
        {
            get => whiteboardMarker;
            set
            {
                whiteboardMarker = value;
                OnPropertyChanged("WhiteboardMarker");
            }
        }
        /// <summary>
        /// The pen width starts at 5 until the palette changes it.
        /// </summary>
        private int whiteboardPenWidth = 5;

        public int WhiteboardPenWidth
        {
            get => whiteboardPenWidth;
            set
            {
                whiteboardPenWidth = value;
                OnPropertyChanged("WhiteboardPenWidth");
            }
        }
        /// <summary>
        /// Plain auto-properties that raise no change notifications. The video-slide autoplay hint
        /// starts switched on.
        /// </summary>
        public bool WhiteboardPaletteShowing { get; set; }
        public bool ShowVideoSlideAutoplayHint { get; set; } = true;
        /// <summary>
        /// Is true while the whiteboard history has never been replayed on this screen. The
        /// constructor sets it to the opposite of Whiteboard.Visible. The first
        /// WhiteboardVisibility event that finds it true replays the history and clears it.
        /// Example: joining with the whiteboard hidden gives true, and the first visibility event
        /// then draws everything recorded so far.
        /// </summary>
        private bool whiteboardNeverLoaded = true;

        /// <summary>
        /// Maps a participant id to its attendee pod number. fixAttendeeStreams fills it from slot
        /// indexes, and camera-on events add to it. Entries are removed on camera-off, on leave, on
        /// presenter change and when the local camera goes off.
        /// </summary>
        public Dictionary<string, int> AttendeeStreams { get; set; }
        
		/// <summary>
		/// Hands out the chat view model's own collection, so bindings see the same instance that
		/// ChatViewModel adds messages to.
		/// </summary>
		public ObservableCollection<ChatMessage> Messages => ChatViewModel.Messages;

        /// <summary>
        /// Gives the presenter control row a height of 30 for the presenter and 0 for everyone
        /// else. The IsPresenter setter raises its change.
        /// </summary>
        public int PresenterControlRowHeight {
            get {
                if(!IsPresenter) {
                    return 0;
                }
                return 30;
            }
        }

        /// <summary>
        /// Picks the background image. When the background is "Custom", the custom background's URL
        /// is used, which is null if no custom background is set. Two named backgrounds have their
        /// own images. Any other value, including a null Settings or Background, gives the default
        /// logo. The Custom branch reads Settings without a null check, which works because that
        /// branch is reached only when Settings.Background equals "Custom".
        /// </summary>
        public string MeetingBackgroundUrl {
            get
            {
                if (!"Custom".Equals(Meeting.Data.Settings?.Background))
                {
                    if ("mercedes-madness".Equals(Meeting.Data.Settings?.Background))
                    {
                        return "https://meetings.bribera.example/images/backgrounds/logos/mercedes-madness.svg";
                    }
                    if ("instant-pay".Equals(Meeting.Data.Settings?.Background))
                    {
                        return "https://meetings.bribera.example/images/backgrounds/logos/instant-pay.svg";
                    }
                    return "https://meetings.bribera.example/images/logos/bribera-registered.svg";
                }
                else {
                    return Meeting.Data.Settings.CustomBackground?.Url;
                }
            }
        }
        /// <summary>
        /// Uses the same choice of background as MeetingBackgroundUrl: dark for one named
        /// background, light grey for other built-in ones, and transparent for Custom.
        /// </summary>
        public Color MeetingBackgroundColor
        {
            get
            {
                if (!"Custom".Equals(Meeting.Data.Settings?.Background))
                {
                    if ("mercedes-madness".Equals(Meeting.Data.Settings?.Background))
                    {
                        return Color.FromHex("#202020");
                    }
                    return Color.FromHex("#F5F5F5");
                }
                else {
                    return Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Matches MeetingBackgroundColor except in the Custom case, which gets light grey here
        /// instead of transparent.
        /// </summary>
        public Color WaitingRoomBackgroundColor
        {
            get
            {
                if (!"Custom".Equals(Meeting.Data.Settings?.Background))
                {
                    if ("mercedes-madness".Equals(Meeting.Data.Settings?.Background))
                    {
                        return Color.FromHex("#202020");
                    }
                    return Color.FromHex("#F5F5F5");
                }
                else
                {
                    return Color.FromHex("#F5F5F5");
                }
            }
        }

        /// <summary>
        /// Starts true. It is cleared the first time a presenter stream loads while it is set, and
        /// it is set from presenter pause events and from ToggleVideo when the local user is
        /// presenter. In ToggleStreamLoaded it also stops StartPresenterStream from firing more
        /// than once.
        /// </summary>
        bool showPresenterOverlay = true;
        public bool ShowPresenterOverlay {
            get => showPresenterOverlay;
            set {
                showPresenterOverlay = value;
                OnPropertyChanged("ShowPresenterOverlay");
            }
        }

        /// <summary>
        /// Starts true. It is cleared together with the presenter overlay when the presenter stream
        /// starts, and it follows owner pause events and the owner's own ToggleVideo.
        /// </summary>
        bool showOwnerOverlay = true;
        public bool ShowOwnerOverlay {
            get => showOwnerOverlay;
            set {
                showOwnerOverlay = value;
                OnPropertyChanged("ShowOwnerOverlay");
            }
        }

        /// <summary>
        /// The order of setup matters here. AttendeeStreams must exist before fixAttendeeStreams
        /// fills it. NextAvailablePod must run after that, so the participants view model gets a
        /// free pod. The socket subscription comes last, so no event is handled before the children
        /// exist.
        /// </summary>
        public MeetingsPageViewModel(Meeting meeting)
        {
            Meeting = meeting;

            // The static Equals compares the string values. A null presenter id gives false for
            // any non-null local id.
            IsPresenter = Equals(Meeting.Data.Presenter, Meeting.Me.Id);
            Meeting.Me.Presenter = IsPresenter;

            ChatViewModel = new ChatPageViewModel(Meeting);
            PresentationsViewModel = new PresentationsPageViewModel(Meeting);
            AskQuestionViewModel = new AskQuestionViewModel(Meeting);
            AnswerQuestionViewModel = new AnswerQuestionViewModel(Meeting);
            InvitePeopleViewModel = new InvitePeoplePageViewModel(Meeting);

            // Built from InvitePeopleViewModel's SelectedContacts, so InvitePeopleViewModel has to
            // be created first.
            InviteRecipientsViewModel = new InviteRecipientsPageViewModel(InvitePeopleViewModel.SelectedContacts);

            // If the whiteboard is already visible when the meeting is joined, the flag starts
            // false, so a later visibility event does not replay the history a second time.
            whiteboardNeverLoaded = !Meeting.Data.Modules.Whiteboard.Visible;
            AttendeeStreams = new Dictionary<string, int>();
            fixAttendeeStreams();

            ParticipantsViewModel = new ParticipantsPageViewModel(Meeting);
            ParticipantsViewModel.NextAvailableAttendeePod = NextAvailablePod();

            LiveMeetingsApp.SocketServer.EventReceived += socketServerEventHandler;
        }

        /// <summary>
        /// The lowest pod number from 1 that no stream in AttendeeStreams holds, at most 17. When no
        /// streams are tracked the result is 1.
        /// </summary>
        public int NextAvailablePod() {
            // Counts up from 1 past every pod number already in use. Example: with pods {1, 2, 4}
            // taken, the loop stops at 3. Pod 0 is never returned. The bound of 17 ends the search
            // even when every pod from 1 to 16 is held.
            var n = 1;
            while(AttendeeStreams.Values.Contains(n) && n < 17) {
                n++;
            }
            return n;
        }

        /// <summary>
        /// Makes Meeting.Data.Streams a 17-slot array. Each non-blank participant id in the first
        /// 17 slots is recorded as participant to slot index in AttendeeStreams and in that
        /// participant's history entry. Example: a 5-entry array becomes 17 slots, with indexes 5
        /// to 16 left null.
        /// </summary>
        private void fixAttendeeStreams() {
            AnalyticsHelper.JustLog("FixAttendeeStreams");
            var streams = new string[17];

            // Math.Min truncates a longer server array to 17 entries. A shorter one leaves the
            // remaining slots null in the fresh array.
            for (int i = 0; i < Math.Min(Meeting.Data.Streams.Length, streams.Length); i++)
            {
                streams[i] = Meeting.Data.Streams[i];
                string participantId = Meeting.Data.Streams[i];
                if (!string.IsNullOrWhiteSpace(participantId))
                {
                    // Entries are only added or overwritten here. An id that is no longer in the
                    // array keeps its old pod mapping from an earlier call.
                    AttendeeStreams[participantId] = i;
                    Meeting.Data.Modules.Participants.History[participantId].PodNumber = i;
                }
            }

            // Swapping in the fixed-length array means later writes such as Streams[pod] land in a
            // 17-slot array, whatever length the server sent.
            Meeting.Data.Streams = streams;
        }

        /// <summary>
        /// The ToggleCamera handler assigns this setter when the event concerns the local user.
        /// Replacing Meeting.Me changes every media-related computed property, so all of them are
        /// raised together.
        /// </summary>
        public MeetingParticipant Me {
            get => Meeting.Me;
            set {
                Meeting.Me = value;
                OnPropertyChanged("MicMuted");
                OnPropertyChanged("CameraOn");
                OnPropertyChanged("AllowMute");
                OnPropertyChanged("AllowCamera");
                OnPropertyChanged("AllowCameraControls");
                OnPropertyChanged("AllowMediaAccess");
                OnPropertyChanged("MicImage");
                OnPropertyChanged("CameraImage");
                OnPropertyChanged("CameraSwitchImage");
            }
        }

        /// <summary>
        /// Owner status is read from the local participant each time, so it follows whatever Me
        /// currently holds.
        /// </summary>
        public bool IsOwner => Me.Owner;
        public bool IsNotOwner => !IsOwner;
        /// <summary>
        /// Invites need both ownership and a non-null Member.
        /// </summary>
        public bool AllowMeetingInvites => Me.Owner && Member != null;
        /// <summary>
        /// Owners answer questions through the owner views, so only non-owners get the questions
        /// icon in the icon row.
        /// </summary>
        public bool ShowQuestionsOnIconRow => !IsOwner;

        private bool presenter;
        /// <summary>
        /// Set in the constructor, on PresentationStart and on TogglePresenterChange. The setter
        /// raises every presenter-dependent property, including ShowPresenterControls, so the
        /// presenter controls appear once Presentation has already been set.
        /// </summary>
        public bool IsPresenter
        {
            get => presenter;
            set {
                presenter = value;
                OnPropertyChanged("IsPresenter");
                OnPropertyChanged("ShowPresenterControls");
                OnPropertyChanged("AllowWhiteboard");
                OnPropertyChanged("ShowWhiteboard");
                OnPropertyChanged("ShowWhiteboardPalette");
                OnPropertyChanged("PresenterControlRowHeight");
                OnPropertyChanged("NoSharedContentText");
                OnPropertyChanged("AllowMute");
                OnPropertyChanged("AllowCamera");
                OnPropertyChanged("AllowCameraControls");
                OnPropertyChanged("MicImage");
                OnPropertyChanged("CameraImage");
                OnPropertyChanged("CameraSwitchImage");
            }
        }

        /// <summary>
        /// Fills the WebServices.MeetingUrl format string with the meeting id.
        /// </summary>
        public string MeetingUrl => string.Format(WebServices.MeetingUrl, Meeting.Id);
        public bool ShowPresenterControls => IsPresenter && Presentation != null;

        //Meeting Started
        public bool MeetingStarted => Meeting.Data != null && Meeting.Data.Started;
        public bool MeetingNotStarted => Meeting.Data != null && !Meeting.Data.Started;
        /// <summary>
        /// Exactly one of the two waiting rooms shows before the start, chosen by ownership.
        /// </summary>
        public bool ShowParticipantWaitingRoom => MeetingNotStarted && !IsOwner;
        public bool ShowOwnerWaitingRoom => MeetingNotStarted && IsOwner;

        //Media Permissions
        public bool PreviousMuteState { get; set; }
        /// <summary>
        /// Reads and writes the local participant's Muted flag directly. ToggleAudio and
        /// ResetCameraControls go through this setter so the microphone icon refreshes.
        /// </summary>
        public bool MicMuted {
            get => Meeting.Me.Muted;
            set {
                Meeting.Me.Muted = value;
                OnPropertyChanged("MicMuted");
                OnPropertyChanged("MicImage");
                OnPropertyChanged("AllowCamera");
            }
        }
        /// <summary>
        /// Backed by Meeting.Me.Paused. The TogglePause handler writes Me.Paused directly, which
        /// skips these notifications.
        /// </summary>
        public bool VideoPaused {
            get => Meeting.Me.Paused;
            set {
                Meeting.Me.Paused = value;
                OnPropertyChanged("VideoPaused");
                OnPropertyChanged("CameraImage");
                OnPropertyChanged("AllowMute");
            }
        }
        private CameraDirection cameraDirection;
        /// <summary>
        /// Affects only the switch-camera icon, and only off Android.
        /// </summary>
        public CameraDirection CameraDirection {
            get => cameraDirection;
            set {
                cameraDirection = value;
                OnPropertyChanged("CameraSwitchImage");
            }
        }
        /// <summary>
        /// This local flag is separate from Meeting.Me.CameraOn. It drives ShowCameraOverlay, while
        /// AllowMute, AllowCamera and AllowCameraControls read the participant's CameraOn instead.
        /// </summary>
        private bool cameraOn = false;
        public bool CameraOn {
            get => cameraOn;
            set {
                cameraOn = value;
                OnPropertyChanged("CameraOn");
                OnPropertyChanged("CameraImage");
                OnPropertyChanged("ShowCameraOverlay");
            }
        }
        public bool ShowCameraOverlay => !cameraOn;
        /// <summary>
        /// The presenter always gets the mute and camera controls. Other users get them only once
        /// their participant record shows the camera on.
        /// </summary>
        public bool AllowMute => IsPresenter || Meeting.Me.CameraOn;
        public bool AllowCamera => IsPresenter || Meeting.Me.CameraOn;
        /// <summary>
        /// Owners also get the camera control row, even with their camera off.
        /// </summary>
        public bool AllowCameraControls => IsOwner || IsPresenter || Meeting.Me.CameraOn;
        public bool AllowMediaAccess => Meeting.Me.AllowMediaAccess;

        /// <summary>
        /// Owners always get participants, chat and questions. Other users get them only when the
        /// module is enabled. Presentations are for owners only, and the whiteboard is for the
        /// presenter only.
        /// </summary>
        public bool AllowParticipants => ParticipantsVisible || IsOwner;
        public bool AllowChat => ChatVisible || IsOwner;
        public bool AllowPresentations => IsOwner;
        public bool AllowWhiteboard => IsPresenter;
        public bool AllowQuestions => QuestionsVisible || IsOwner;

        public bool ParticipantsVisible => Meeting.Data != null && Meeting.Data.Modules.Participants.Enabled;
        public bool ChatVisible => Meeting.Data != null && Meeting.Data.Modules.Chat.Enabled;
        /// <summary>
        /// Delegates to AnswerQuestionViewModel, which the ToggleQuestionAccess case updates.
        /// </summary>
        public bool QuestionsVisible => this.AnswerQuestionViewModel.QuestionsVisible;
        public bool ShowWhiteboard => Meeting.Data != null && Meeting.Data.Modules.Whiteboard.Visible;
        
        /// <summary>
        /// The palette shows only when the user may draw and the board is visible. Both the
        /// IsPresenter setter and the visibility paths raise it.
        /// </summary>
        public bool ShowWhiteboardPalette => AllowWhiteboard && ShowWhiteboard;
        /// <summary>
        /// The mic and camera icons are resource names chosen by the muted and paused flags.
        /// </summary>
        public string MicImage => MicMuted ? "ic_mic_off_white_24dp" : "ic_mic_white_24dp";
        public string CameraImage => VideoPaused ? "ic_videocam_off_white_24dp" : "ic_videocam_white_24dp";
        /// <summary>
        /// On Android the front-camera icon is always used. Elsewhere the icon follows
        /// CameraDirection.
        /// </summary>
        public string CameraSwitchImage {
            get {
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    return "ic_camera_front_white_24dp";
                }
                return (CameraDirection.Equals(CameraDirection.Front)) ? "ic_camera_front_white_24dp" : "ic_camera_rear_white_24dp";
            }
        }

        /// <summary>
        /// The presenter sees the owner-side empty-content text and everyone else the general one.
        /// The IsPresenter setter refreshes it.
        /// </summary>
        public string NoSharedContentText {
            get {
                if (IsPresenter) {
                    return AppResources.NoSharedContentOwner;
                }
                return AppResources.NoSharedContent;
            }
        }

        private int slideNumber;
        /// <summary>
        /// A 1-based slide index. The setter refreshes the counter text and both navigation flags.
        /// It changes on PresentationStart and PresentationSlideChange, not when PreviousSlide or
        /// NextSlide send a request.
        /// </summary>
        public int SlideNumber {
            get => slideNumber;
            set {
                slideNumber = value;
                OnPropertyChanged("CurrentSlideNumber");
                OnPropertyChanged("AllowPreviousSlide");
                OnPropertyChanged("AllowNextSlide");
            }
        }
        /// <summary>
        /// Example: slide 3 of 10 shows "3 / 10". Both Previous and Next are then allowed. At 10
        /// Next turns false, and at 1 Previous turns false. With no presentation the counter is
        /// empty and Next is false.
        /// </summary>
        public string CurrentSlideNumber => (Presentation != null) ? $"{slideNumber} / {Presentation.Slides.Count}" : "";
        public bool AllowPreviousSlide => slideNumber > 1;
        public bool AllowNextSlide => Presentation != null && slideNumber < Presentation.Slides.Count;

        /// <summary>
        /// Gives the self label when the local user is the presenter and the presenter's name
        /// otherwise. When the id is blank or not found in the participants list, it falls back to
        /// the generic presenter label.
        /// </summary>
        public string PresenterName {
            get {
                if (!string.IsNullOrWhiteSpace(Meeting.Data.Presenter)) {
                    var presenter = ParticipantsViewModel.ParticipantById(Meeting.Data.Presenter);
                    if (presenter != null) {
                        if (Me.Id.Equals(presenter.Id)) {
                            return AppResources.CameraLabelSelfPresenter;
                        }
                        return string.Format(AppResources.CameraLabelPresenterWithName, presenter.Name);
                    }
                }
                return AppResources.CameraLabelPresenter;
            }
        }
        /// <summary>
        /// Uses the self-host label only when the ids match and the local user is flagged Owner.
        /// Otherwise it gives the host's name. A blank or unknown owner id returns the same generic
        /// label as PresenterName.
        /// </summary>
        public string OwnerName {
            get {
                if (!string.IsNullOrWhiteSpace(Meeting.Data.Owner)) {
                    var owner = ParticipantsViewModel.ParticipantById(Meeting.Data.Owner);
                    if (owner != null) {
                        if (Me.Id.Equals(owner.Id) && Me.Owner) {
                            return AppResources.CameraLabelSelfHost;
                        }
                        return string.Format(AppResources.CameraLabelHostWithName, owner.Name);
                    }
                }
                return AppResources.CameraLabelPresenter;
            }
        }

        /// <summary>
        /// These invite hashes are the owner and presenter participant ids held in Meeting.Data.
        /// Example: presenter id "p1" gives the desktop stream name "p1-desktop".
        /// </summary>
        public string OwnerInviteHash => Meeting.Data.Owner;
        public string PresenterInviteHash => Meeting.Data.Presenter;
        public string DesktopStreamName => $"{PresenterInviteHash}-desktop";

        /// <summary>
        /// Restores whatever the media presenter module currently shows, checking presentation,
        /// then browser, then desktop. Only the first match is applied. Typically used when opening
        /// the page on a meeting already in progress.
        /// </summary>
        public void LoadCurrentMedia() {
            if(Meeting.Data.Modules.MediaPresenter.IsPresentationShowing()) {
                Presentation = Meeting.Data.Modules.MediaPresenter.Presentations.Presentation;
                SlideNumber = Meeting.Data.Modules.MediaPresenter.Presentations.ActiveSlideNumber;
                ChangeSlide(this, new PresentationSlideEventArgs(SlideNumber));
            }else  if (Meeting.Data.Modules.MediaPresenter.IsBrowserShowing())
            {
                ToggleBrowser(this, new ToggleStateEventArgs(true));
                BrowserLocation(this, new BrowserLocationEventArgs() { Url = Meeting.Data.Modules.MediaPresenter.Browser.Url });
            }
            else if (Meeting.Data.Modules.MediaPresenter.IsDesktopShowing())
            {
                ToggleDesktopStream(this, new ToggleStateEventArgs(true));
            }
        }

        /// <summary>
        /// Replays the stored drawing history from its last element to its first. It then sends one
        /// Undo for each unit of HistoryStep, so the board ends at the same undo position. Example:
        /// HistoryStep 2 gives two Undo events after the replay. The WhiteboardVisibility case
        /// repeats this replay.
        /// </summary>
        public void DrawCurrentWhiteboard()
        {
            if (Meeting.Data.Modules.Whiteboard.Visible  && Meeting.Data.Modules.Whiteboard != null && Meeting.Data.Modules.Whiteboard.History.Count > 0)
            {
                foreach (var draw in Meeting.Data.Modules.Whiteboard.History.AsEnumerable().Reverse())
                {
                    if (DrawOnWhiteboard != null)
                    {
                        DrawOnWhiteboard(this, new WhiteboardDrawEventArgs() { Draw = draw });
                    }
                }

                if (Meeting.Data.Modules.Whiteboard.HistoryStep != 0)
                {
                    for (var i = Meeting.Data.Modules.Whiteboard.HistoryStep; i > 0; i--)
                    {
                        DrawOnWhiteboard?.Invoke(this, new WhiteboardDrawEventArgs() { Draw = new WhiteboardDraw() { Action = WhiteboardAction.Undo } });
                    }
                }
            }
        }

        /// <summary>
        /// Emits the start event and then runs the local start logic at once, without waiting for
        /// the server's MeetingStart event.
        /// </summary>
        public void StartMeeting()
        {
            var socketEvent = new StartMeetingEvent(Meeting.Data.Id, Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
            startMeetingLogic();
        }

        /// <summary>
        /// Raises camera-on and unpause for each tracked pod, so the page can rebuild attendee
        /// views. Nothing happens without a ToggleAttendeeCamera subscriber or with no streams.
        /// Name is null for ids the participants list does not know.
        /// </summary>
        public void CheckForAttendeeStreams()
        {
            AnalyticsHelper.JustLog("checking attendee streams");
            if (ToggleAttendeeCamera != null && AttendeeStreams.Count > 0)
            {
                foreach (KeyValuePair<string, int> entry in AttendeeStreams)
                {
                    AnalyticsHelper.JustLog("id:" + entry.Key + " pod:" + entry.Value);

                    AnalyticsHelper.JustLog("checking attendee streams");


                    ToggleAttendeeCamera(this, new ToggleAttendeePodEventArgs() { State = true, Id = entry.Key, Name = ParticipantsViewModel.ParticipantById(entry.Key)?.Name, PodNumber = entry.Value });
                    ToggleAttendeePause?.Invoke(this, new ToggleAttendeeStateEventArgs() { State = false, Id = entry.Key });
                }
            }
        }

        /// <summary>
        /// Replaces the whole meeting data with the server's copy. It then runs fixAttendeeStreams
        /// again, because the new Streams array arrives at its raw length, and refreshes the
        /// bindings that depend on module, owner, presenter and background state.
        /// </summary>
        void updateMeetingData(MeetingData newData) {
            AnalyticsHelper.JustLog("UpdateMeetingData");
            Meeting.Data = newData;
            fixAttendeeStreams();

            OnPropertyChanged("MeetingNotStarted");
            OnPropertyChanged("ShowOwnerWaitingRoom");
            OnPropertyChanged("ShowParticipantWaitingRoom");
            OnPropertyChanged("AllowChat");
            OnPropertyChanged("AllowParticipants");
            OnPropertyChanged("AllowPresentations");
            OnPropertyChanged("QuestionsVisible");
            OnPropertyChanged("AllowWhiteboard");
            OnPropertyChanged("ShowWhiteboard");
            OnPropertyChanged("ShowWhiteboardPalette");
            OnPropertyChanged("OwnerName");
            OnPropertyChanged("OwnerInviteHash");
            OnPropertyChanged("PresenterName");
            OnPropertyChanged("PresenterInviteHash");
            OnPropertyChanged("DesktopStreamName");
            OnPropertyChanged("MeetingBackgroundUrl");
        }

        /// <summary>
        /// Stamps StartTime with the device's local time, refreshes the waiting-room bindings, and
        /// raises MeetingStart when there is a handler. It does not change Meeting.Data.Started.
        /// </summary>
        void startMeetingLogic() {
            Meeting.Data.StartTime = DateTime.Now;

            OnPropertyChanged("MeetingNotStarted");
            OnPropertyChanged("ShowOwnerWaitingRoom");
            OnPropertyChanged("ShowParticipantWaitingRoom");

            if(MeetingStart != null) {
                MeetingStart();
            }
        }

        /// <summary>
        /// The single entry point for socket traffic while the page is alive. Start, end, leave and
        /// toast work is posted to the main thread. The other cases run on whichever thread the
        /// socket server raises EventReceived on.
        /// </summary>
        void socketServerEventHandler(object sender, EventReceivedEventArgs args) {
            if(args == null )
            {
                AnalyticsHelper.Track("SocketEventArgsIsNull");
            }

            if(args !=null && args.Response == null)
            {
                AnalyticsHelper.Track("SocketEventArgsResponseIsNull");
            }

            // Null arguments are only logged. With a null args or Response, the switch gets a null
            // event type and falls through to the default case.
            AnalyticsHelper.JustLog("SocketEventReceivedInMeetingsPage", new Dictionary<string, string>() { { "Event", args?.Response?.GetEventType() }, { "Data", args?.Response?.GetResponse()?.ToString() } });
            switch (args?.Response?.GetEventType()) {
                case SocketEventType.MeetingStart:
                    Device.BeginInvokeOnMainThread(() => {
                        startMeetingLogic();
                    });
                    break;
                case SocketEventType.MeetingEnd:
                    Device.BeginInvokeOnMainThread(() => {
                        meetingEnded();
                    });
                    break;
                case SocketEventType.ToggleStreamLoaded:

                    // Stream-loaded events are ignored until the meeting has started.
                    if (!MeetingStarted) { break; }
                    var streamLoadedEvent = args.Response.GetResponse().ToObject<ToggleStreamEvent>();
                    // Set current Me
                    streamLoadedEvent.Data.Participant.MeId = Me.Id;
                    
                    // When the presenter's stream loads, the presenter's id is recorded. If the
                    // presenter overlay is still showing and the page handles
                    // StartPresenterStream, both overlays are hidden and the stream is started
                    // once. Hiding the overlay blocks a second start until a pause event shows it
                    // again.
                    if (streamLoadedEvent.Data.Participant.Presenter && streamLoadedEvent.Data.StreamLoadedState)
                    {
                        if (streamLoadedEvent.Data.StreamLoadedState)
                        {
                            ParticipantsViewModel.UpdateParticipant(streamLoadedEvent.Data.Participant);
                            Meeting.Data.Presenter = streamLoadedEvent.Data.Participant.Id;
                            OnPropertyChanged("PresenterInviteHash");
                            OnPropertyChanged("PresenterName");
                            OnPropertyChanged("PresenterInviteHash");
                            OnPropertyChanged("DesktopStreamName");
                        }
                        if (StartPresenterStream != null && ShowPresenterOverlay)
                        {
                            ShowPresenterOverlay = false;
                            ShowOwnerOverlay = false;
                            StartPresenterStream();
                            OnPropertyChanged("OwnerName");
                            OnPropertyChanged("OwnerInviteHash");
                        }
                    }
                    else if (!streamLoadedEvent.Data.Participant.Presenter && streamLoadedEvent.Data.StreamLoadedState)
                    {
                        // An attendee's pod comes from AttendeeStreams, and 0 means no pod is
                        // known. The participant is always updated, but with pod 0 nothing more
                        // happens. Example: an id mapped to pod 4 is written to Streams[4] and
                        // unpaused.
                        var pod = 0;
                        if (AttendeeStreams.ContainsKey(streamLoadedEvent.Data.Participant.Id))
                        {
                            pod = AttendeeStreams[streamLoadedEvent.Data.Participant.Id];
                        }

                        streamLoadedEvent.Data.Participant.PodNumber = pod;
                        ParticipantsViewModel.UpdateParticipant(streamLoadedEvent.Data.Participant);
                        ParticipantsViewModel.NextAvailableAttendeePod = NextAvailablePod();

                        if (pod == 0) { break; }
                        Meeting.Data.Streams[pod] = streamLoadedEvent.Data.Participant.Id;
                        if (ToggleAttendeePause != null)
                        {
                            ToggleAttendeePause(this, new ToggleAttendeeStateEventArgs() { Id = streamLoadedEvent.Data.Participant.Id, State = false });
                        }
                    }
                    break;

                case SocketEventType.TogglePause:
                    var pauseStreamEvent = args.Response.GetResponse().ToObject<PauseStreamEvent>();
                    
                    // Owner is checked before presenter, so an owner who is also presenter changes
                    // only the owner overlay. The local paused flag follows only when the local
                    // user has that role.
                    if (pauseStreamEvent.Data.Participant.Owner || String.Equals(Meeting.Data.Owner,pauseStreamEvent.Data.Participant.Id))
                    {
                        ShowOwnerOverlay = pauseStreamEvent.Data.PauseState;
                        if (Me.Owner)
                        {
                            Me.Paused = pauseStreamEvent.Data.PauseState;
                        }
                        break;
                    }
                    
                    if (pauseStreamEvent.Data.Participant.Presenter || String.Equals(Meeting.Data.Presenter, pauseStreamEvent.Data.Participant.Id))
                    {
                        ShowPresenterOverlay = pauseStreamEvent.Data.PauseState;
                        if (Me.Presenter)
                        {
                            Me.Paused = pauseStreamEvent.Data.PauseState;
                        }
                        break;
                    }

                    // Every other participant's pause state is applied to its record and forwarded
                    // to the page by id.
                    ParticipantsViewModel.UpdateParticipant(pauseStreamEvent.Data.Participant);
                    if (ToggleAttendeePause != null)
                    {
                        ToggleAttendeePause(this, new ToggleAttendeeStateEventArgs() { Id = pauseStreamEvent.Data.Participant.Id, State = pauseStreamEvent.Data.PauseState });
                    }
                    break;
                case SocketEventType.ToggleMute:
                    var muteStreamEvent = args.Response.GetResponse().ToObject<MuteStreamEvent>();
                    // Do not Mute PresenterOverlay or OwnerOverlay
                    if (muteStreamEvent.Data.Participant.Owner 
                        || muteStreamEvent.Data.Participant.Presenter)
                        break;

                    ParticipantsViewModel.UpdateParticipant(muteStreamEvent.Data.Participant);
                    ToggleAttendeeMute?.Invoke(this, new ToggleAttendeeStateEventArgs() { Id = muteStreamEvent.Data.Participant.Id, State = muteStreamEvent.Data.MuteState });
                    break;
                // For the local user, the local camera flag and the Me record are replaced and
                // toggleCamera shows the toast and starts streaming. For anyone else, camera-on
                // records the pod and camera-off drops the mapping. In both cases the next free
                // pod is recomputed.
                case SocketEventType.ToggleCamera:
                    var cameraEvent = args.Response.GetResponse().ToObject<ToggleCameraEvent>();
                    // Set current Me
                    cameraEvent.Data.Participant.MeId = Me.Id;
                    // Emit Event to Update Participant Overlay
                    cameraEvent.Data.Participant.CameraOn = cameraEvent.Data.CameraState;
                    // The pod number is copied only when the camera turns on. Camera-off leaves
                    // the participant's previous pod unchanged here.
                    if(cameraEvent.Data.CameraState)
                        cameraEvent.Data.Participant.PodNumber = cameraEvent.Data.PodNumber;
                    ParticipantsViewModel.UpdateParticipant(cameraEvent.Data.Participant);
                    if (cameraEvent.Data.Participant.Me)
                    {
                        CameraOn = cameraEvent.Data.CameraState;
                        Me = cameraEvent.Data.Participant;
                        // A payload without a pod number gives pod 0.
                        toggleCamera(cameraEvent.Data.CameraState, Me.Id, cameraEvent.Data.PodNumber);
                    }
                    else
                    {
                        if (cameraEvent.Data.CameraState)
                        {
                            // This overwrites any earlier pod held by the same id, so an attendee
                            // maps to one pod at a time.
                            AttendeeStreams[cameraEvent.Data.Participant.Id] = cameraEvent.Data.PodNumber;
                            cameraEvent.Data.Participant.PodNumber = cameraEvent.Data.PodNumber;
                            ToggleAttendeeCamera?.Invoke(this, new ToggleAttendeePodEventArgs() { State = true, Id = cameraEvent.Data.Participant.Id, PodNumber = cameraEvent.Data.PodNumber, Name = cameraEvent.Data.Participant.Name });
                            ParticipantsViewModel.NextAvailableAttendeePod = NextAvailablePod();
                        }
                        else
                        {
                            //if we can't find the aprticipant then the next lines trigger an index is out of range exception
                            //this changes remove the attendee stream but only if it was found
                            if (AttendeeStreams.ContainsKey(cameraEvent.Data.Participant.Id)) {
                                AttendeeStreams.Remove(cameraEvent.Data.Participant.Id);
                            }

                            ToggleAttendeeCamera?.Invoke(this, new ToggleAttendeePodEventArgs() { State = false, Id = cameraEvent.Data.Participant.Id});
                            ParticipantsViewModel.NextAvailableAttendeePod = NextAvailablePod();
                        }
                    }
                    break;
                // Chat access follows the host's switch, and a message is sent for views that
                // track chat visibility. Only non-owner tablet users see a toast. AllowChat is
                // raised at the end in either case.
                case SocketEventType.ToggleChatAccess:
                    var chatEnabledEvent = args.Response.GetResponse().ToObject<EnabledStateEvent>();
                    Meeting.Data.Modules.Chat.Enabled = chatEnabledEvent.Data.Enabled;
                    MessagingCenter.Send(this, Constants.Messages.ChatToggled);
                    if (chatEnabledEvent.Data.Enabled)
                    {
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.ChatToastTitle, AppResources.ChatHostEnabledMessage);
                            });
                        }
                    }
                    else
                    {
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.ChatToastTitle, AppResources.ChatHostDisabledMessage);
                            });
                        }
                    }
                    OnPropertyChanged("AllowChat");
                    break;
                case SocketEventType.ToggleParticipantAccess:
                    //Get the state of Participants Enabled
                    var participantEnabledEvent = args.Response.GetResponse().ToObject<EnabledStateEvent>();
                    Meeting.Data.Modules.Participants.Enabled = participantEnabledEvent.Data.Enabled;
                    MessagingCenter.Send(this, Constants.Messages.ParticipantsToggled);
                    // On enable, the participant list is rebuilt from the meeting state carried in
                    // the event, since the list may be stale while the module was off.
                    if (participantEnabledEvent.Data.Enabled)
                    {
                        //Refresh our list of participants.
                        ParticipantsViewModel.RefreshParticipants(participantEnabledEvent.Data.CurrentMeetingState.Modules.Participants.History);
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {

                                LiveMeetingsApp.ToastInfo(AppResources.ParticipantsToastTitle, AppResources.ParticipantsViewHostEnabledMessage);
                            });
                        }
                    }else {
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.ParticipantsToastTitle, AppResources.ParticipantsViewHostDisabledMessage);
                            });
                        }
                    }
                    OnPropertyChanged("AllowParticipants");
                    break;
                case SocketEventType.ToggleQuestionAccess:
                    var questionsVisibleEvent = args.Response.GetResponse().ToObject<QuestionsToggleEvent>();
                    // Question visibility is held by AnswerQuestionViewModel rather than
                    // Meeting.Data, which is why QuestionsVisible reads through it.
                    this.AnswerQuestionViewModel.QuestionsVisible = questionsVisibleEvent.Data.Enabled;
                    MessagingCenter.Send(this, Constants.Messages.QuestionsToggled);

                    if (questionsVisibleEvent.Data.Enabled)
                    {
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.QuestionToastTitle, AppResources.QuestionHostEnabledMessage);
                            });
                        }

                    }
                    else
                    {
                        if (TargetIdiom.Tablet.Equals(Device.Idiom) && !IsOwner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.QuestionToastTitle, AppResources.QuestionHostDisabledMessage);
                            });
                        }
                    }
                    OnPropertyChanged("QuestionsVisible");
                    break;
                // A join carries the full meeting state. The data is replaced before the
                // participant list is rebuilt from it. The page is told to refresh presenter views
                // only after the meeting has started.
                case SocketEventType.ParticipantJoin:
                    AnalyticsHelper.JustLog("ParticipantJoinHandler");
                    var eventArgs = args.Response.GetResponse().ToObject<ParticipantJoinEvent>();
                    AnalyticsHelper.JustLog("BeforeUpdateMeetingData");
                    updateMeetingData(eventArgs.MeetingData.Meeting);
                    AnalyticsHelper.JustLog("AfterUpdateMeetingData");
                    ParticipantsViewModel.RefreshParticipants(eventArgs.MeetingData.Meeting.Modules.Participants.History);
                    AnalyticsHelper.JustLog("AfterRefreshParticipants");
                    
                    if (PresenterToggled != null && !MeetingNotStarted)
                    {
                        PresenterToggled(this, null);
                    }
                    break;
                case SocketEventType.ParticipantLeave:
                    var leaveEvent = args.Response.GetResponse().ToObject<ParticipantLeaveEvent>();
                    // As in the stream and camera cases, MeId is filled in before User.Me is read.
                    leaveEvent.User.MeId = Meeting.Me.Id;
                    if (leaveEvent.User.Me)
                    {
                        // When the local user is the one leaving, whether blocked or not, the
                        // meeting is ended here, on the main thread as for meeting:end. No
                        // participant list cleanup follows.
                        Device.BeginInvokeOnMainThread(() => {
                            meetingEnded(leaveEvent.Data.Blocked);
                        });
                    } else {
                        // For another participant's leave: the list entry is removed, the slides
                        // are closed if the leaver was presenter, and any attendee pod they held
                        // is freed and the next free pod is recomputed.
                        ParticipantsViewModel.RemoveParticipant(leaveEvent.User.Id);
                        if (String.Equals(Meeting.Data.Presenter,leaveEvent.User.Id))
                        {
                            if(ChangeSlide != null)
                            {
                                ChangeSlide(this, new PresentationSlideEventArgs() { End = true });
                            }
                        }
                        if (AttendeeStreams.ContainsKey(leaveEvent.User.Id))
                        {
                            AttendeeStreams.Remove(leaveEvent.User.Id);
                            if (ToggleAttendeeCamera != null)
                            {
                                ToggleAttendeeCamera(this, new ToggleAttendeePodEventArgs() { State = false, Id = leaveEvent.User.Id });
                            }
                            ParticipantsViewModel.NextAvailableAttendeePod = NextAvailablePod();
                        }
                    }
                    break;
                case SocketEventType.ParticipantBlocked:
                    var blockEvent = args.Response.GetResponse().ToObject<ParticipantBlockEvent>();
                    // A block removes only the list entry. Pods and streams are left to the leave
                    // or camera events.
                    ParticipantsViewModel.RemoveParticipant(blockEvent.Data.Participant.Id);
                    break;
                case SocketEventType.ChatClear:
                    ChatViewModel.ClearMessages();
                    break;
                case SocketEventType.ChatSend:
                    var chatMessageEvent = args.Response.GetResponse().ToObject<ChatEvent>();
                    ChatViewModel.ReceiveMessage(chatMessageEvent.Data.Message);
                    break;
                // Starting a desktop stream closes the browser and any running presentation view
                // first. Stopping it only forwards the false state.
                case SocketEventType.DesktopStream:
                    var toggleDesktopEvent = args.Response.GetResponse().ToObject<ToggleDesktopStreamEvent>();

                    if (ToggleBrowser != null && toggleDesktopEvent.Data.StreamState) {
                        ToggleBrowser(this, new ToggleStateEventArgs(false));
                    }
                    if (ChangeSlide != null && Presentation != null && toggleDesktopEvent.Data.StreamState) {
                        ChangeSlide(this, new PresentationSlideEventArgs() { End = true });
                    }

                    ToggleDesktopStream?.Invoke(this, new ToggleStateEventArgs(toggleDesktopEvent.Data.StreamState));

                    break;
                // A new presentation may come with a presenter change, so IsPresenter is
                // recomputed. The browser and desktop are closed, and the page is told to start at
                // the given slide.
                case SocketEventType.PresentationStart:
                    var startPresentationEvent = args.Response.GetResponse().ToObject<PresentationStartEvent>();
                    Presentation = startPresentationEvent.Data.Presentation;
                    IsPresenter = Equals(this.Meeting.Data.Presenter, Meeting.Me.Id);
                    SlideNumber = startPresentationEvent.Data.StartSlide;
                    ToggleBrowser?.Invoke(this, new ToggleStateEventArgs(false));
                    ToggleDesktopStream?.Invoke(this, new ToggleStateEventArgs(false));
                    ChangeSlide?.Invoke(this, new PresentationSlideEventArgs() { Start = true, SlideNumber = startPresentationEvent.Data.StartSlide });
                    break;
                case SocketEventType.PresentationSlideChange:
                    var changeSlideEvent = args.Response.GetResponse().ToObject<PresentationChangeSlideEvent>();
                    // This case does nothing unless the page handles ChangeSlide. The video check
                    // uses SlideNumber before it is updated, so it pauses the slide being left.
                    // Example: moving from video slide 2 to 3 emits a pause for slide 2 at time 0,
                    // then SlideNumber becomes 3.
                    if (ChangeSlide != null)
                    {
                        ChangeSlide(this, new PresentationSlideEventArgs(changeSlideEvent.Data.NewSlideNumber));
                        if(Presentation.IsVideoSlide(SlideNumber)) {
                            PauseVideoSlide(SlideNumber, 0);
                        }
                        SlideNumber = changeSlideEvent.Data.NewSlideNumber;
                    }
                    break;
                // Play and pause events sent by the local user are skipped, because the local
                // player already changed state.
                case SocketEventType.PresentationVideoPlay:
                    var playVideoSlideEvent = args.Response.GetResponse().ToObject<PresentationVideoStateEvent>();
                    if(Meeting.Me.Equals(playVideoSlideEvent.User)) {
                        break;
                    }
                    ToggleVideoSlide?.Invoke(this, new TogglePresentationVideo { Play=true,  currentTime =playVideoSlideEvent.Data.CurrentTime });
                    break;
                case SocketEventType.PresentationVideoPause:
                    var pauseVideoSlideEvent = args.Response.GetResponse().ToObject<PresentationVideoStateEvent>();
                    if(Meeting.Me.Equals(pauseVideoSlideEvent.User)) {
                        break;
                    }
                    ToggleVideoSlide?.Invoke(this, new TogglePresentationVideo { Pause = true, currentTime = pauseVideoSlideEvent.Data.CurrentTime });
                    break;
                // Seek events are forwarded whoever sent them.
                case SocketEventType.PresentationVideoSeek:
                    var seekVideoSlideEvent = args.Response.GetResponse().ToObject<PresentationVideoStateEvent>();
                    ToggleVideoSlide?.Invoke(this, new TogglePresentationVideo { Seek = true, currentTime = seekVideoSlideEvent.Data.CurrentTime });
                    break;
                // Clears the presentation, refreshes the presenter controls and tells the page to
                // close the slide view.
                case SocketEventType.PresentationEnd:
                    Presentation = null;
                    OnPropertyChanged("ShowPresenterControls");
                    ChangeSlide?.Invoke(this, new PresentationSlideEventArgs() { End = true });
                    break;
                case SocketEventType.TogglePresenterChange:
                    var presenterChangeEvent = args.Response.GetResponse().ToObject<PresenterChangeEvent>();
                    // On success, the new presenter is flagged, local presenter state is set on
                    // both the view model and Me, and the record is updated. Non-owners get a
                    // toast when they become presenter. On error, a toast shows, and the list is
                    // refreshed when the event carries meeting state.
                    if (!presenterChangeEvent.IsError) {
                        presenterChangeEvent.Data.Participant.Presenter = true;
                        IsPresenter = Me.Presenter = presenterChangeEvent.Data.Participant.Equals(Meeting.Me);
                        ParticipantsViewModel.UpdateParticipant(presenterChangeEvent.Data.Participant, true);
                        Meeting.Data.Presenter = presenterChangeEvent.Data.Participant.Id;

                        if (presenterChangeEvent.Data.Participant.Equals(Meeting.Me) && !Meeting.Me.Owner)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                LiveMeetingsApp.ToastInfo(AppResources.Presenter,AppResources.YouArePresenterMessage);
                            });
                        }

                        // The new presenter's attendee pod entry is dropped. No camera-off event
                        // is raised to the page here.
                        if (AttendeeStreams.ContainsKey(presenterChangeEvent.Data.Participant.Id)) {
                            AttendeeStreams.Remove(presenterChangeEvent.Data.Participant.Id);
                        }
                        OnPropertyChanged("PresenterName");
                        OnPropertyChanged("PresenterInviteHash");
                        OnPropertyChanged("DesktopStreamName");
                        if (PresenterToggled != null)
                        {
                            PresenterToggled(this, null);
                        }

                    } else {
                        Device.BeginInvokeOnMainThread(() => {
                            LiveMeetingsApp.ToastError(AppResources.Presenter, AppResources.MakePresenterError);
                        });

                        if (presenterChangeEvent.Data.MeetingState != null) {
                            ParticipantsViewModel.RefreshParticipants(presenterChangeEvent.Data.MeetingState.Modules.Participants.History);
                        }
                    }
                    break;
                // Clear, undo and redo are forwarded as actions and leave the stored History as it
                // is. Only draw events are added to it.
                case SocketEventType.WhiteboardClear:
                    DrawOnWhiteboard?.Invoke(this, new WhiteboardDrawEventArgs() { Draw = new WhiteboardDraw() { Action = WhiteboardAction.Clear } });
                    break;
                case SocketEventType.WhiteboardDraw:
                    var drawWhiteboardEvent = args.Response.GetResponse().ToObject<WhiteboardDrawEvent>();
                    // A draw is stored only when the page handles DrawOnWhiteboard. The local
                    // user's own draws are stored but not drawn again, because the page drew them
                    // already.
                    if (DrawOnWhiteboard != null) {
                        drawWhiteboardEvent.Data.Action = WhiteboardAction.Draw;
                        Meeting.Data.Modules.Whiteboard.AddHistory(drawWhiteboardEvent.Data);
                        if(!Equals(drawWhiteboardEvent.User, Meeting.Me)) {
                            DrawOnWhiteboard.Invoke(this, new WhiteboardDrawEventArgs() { Draw = drawWhiteboardEvent.Data });
                        }
                    }
                    break;
                case SocketEventType.WhiteboardUndo:
                    DrawOnWhiteboard?.Invoke(this, new WhiteboardDrawEventArgs() { Draw = new WhiteboardDraw() { Action = WhiteboardAction.Undo } });
                    break;
                case SocketEventType.WhiteboardRedo:
                    DrawOnWhiteboard?.Invoke(this, new WhiteboardDrawEventArgs() { Draw = new WhiteboardDraw() { Action = WhiteboardAction.Redo } });
                    break;
                // Applies the host's visibility and notifies the palette. The first time on this
                // screen, it replays the stored history and the HistoryStep undos in the same way
                // as DrawCurrentWhiteboard.
                case SocketEventType.WhiteboardVisibility:
                    var toggleWhiteboardVisibilityEvent = args.Response.GetResponse().ToObject<VisibilityStateEvent>();
                    Meeting.Data.Modules.Whiteboard.Visible = toggleWhiteboardVisibilityEvent.Data.Visible;
                    MessagingCenter.Send(this, Constants.Messages.WhiteboardPaletteToggled);
                    OnPropertyChanged("ShowWhiteboard");

                    if (whiteboardNeverLoaded) {
                        whiteboardNeverLoaded = false;
                        if (Meeting.Data.Modules.Whiteboard != null && Meeting.Data.Modules.Whiteboard.History.Count > 0) {
                            foreach (var draw in Meeting.Data.Modules.Whiteboard.History.AsEnumerable().Reverse()) {
                                if (DrawOnWhiteboard != null) {
                                    DrawOnWhiteboard(this, new WhiteboardDrawEventArgs() { Draw = draw });
                                }
                            }

                            if (Meeting.Data.Modules.Whiteboard.HistoryStep != 0) {
                                for (var i = Meeting.Data.Modules.Whiteboard.HistoryStep; i > 0; i--) {
                                    DrawOnWhiteboard?.Invoke(this, new WhiteboardDrawEventArgs() { Draw = new WhiteboardDraw() { Action = WhiteboardAction.Undo } });
                                }
                            }
                        }
                    }
                    break;
                // Showing the browser closes any running presentation view and the desktop stream.
                // The visibility state itself is forwarded in both directions.
                case SocketEventType.BrowserVisibility:
                    var toggleBrowserEvent = args.Response.GetResponse().ToObject<VisibilityStateEvent>();
                   

                    if (ChangeSlide != null && Presentation != null && toggleBrowserEvent.Data.Visible)
                    {
                        ChangeSlide(this, new PresentationSlideEventArgs() { End = true });
                    }
                    if (ToggleDesktopStream != null && toggleBrowserEvent.Data.Visible)
                    {
                        ToggleDesktopStream(this, new ToggleStateEventArgs(false));
                    }
                    if(ToggleBrowser != null) {

                        ToggleBrowser(this, new ToggleStateEventArgs(toggleBrowserEvent.Data.Visible));

                    }
                    break;
                case SocketEventType.BrowserLocation:
                    var browserLocationEvent = args.Response.GetResponse().ToObject<BrowserLocationEvent>();
                    if (BrowserLocation != null) {
                        BrowserLocation(this, new BrowserLocationEventArgs() { Url = browserLocationEvent.Data.Url });
                    }
                    break;
                // Handled the same way as a join: the data is replaced and then the participant
                // list is rebuilt, but without the presenter refresh.
                case SocketEventType.MeetingCurrentState:
                    // Received at app startup of Host
                    var currentStateEvent = args.Response.GetResponse().ToObject<MeetingCurrentStateEvent>();
                    updateMeetingData(currentStateEvent.Data.Meeting);
                    ParticipantsViewModel.RefreshParticipants(currentStateEvent.Data.Meeting.Modules.Participants.History);
                    break;
                // Stores the new background name and, when one is sent, a fresh custom background
                // holding only its URL. It then refreshes the three background bindings. An event
                // without a custom background keeps the previous one.
                case SocketEventType.MeetingBackgroundChange:
                    var lobbyBackgroundUrlEvent = args.Response.GetResponse().ToObject<MeetingBackgroundChange>();
                    // A meeting without settings gets them with its first background change.
                    Meeting.Data.Settings = Meeting.Data.Settings ?? new MeetingSettings();
                    Meeting.Data.Settings.Background = lobbyBackgroundUrlEvent.Data.Background;
                    if (lobbyBackgroundUrlEvent.Data.CustomBackground != null) {
                        Meeting.Data.Settings.CustomBackground = new Models.CustomBackground() {
                            Url = lobbyBackgroundUrlEvent.Data.CustomBackground?.Url
                        };
                    }
                    OnPropertyChanged("MeetingBackgroundUrl");
                    OnPropertyChanged("MeetingBackgroundColor");
                    OnPropertyChanged("WaitingRoomBackgroundColor");
                    break;
                case SocketEventType.BackgroundChangeEvent:
                    //Host Only
                    var backgroundChangeEvent = args.Response.GetResponse().ToObject<BackgroundChangeEvent>();
                    // Forwards only the sending user's id to the page.
                    this.BackgroundChanged?.Invoke(this, new ToggleAttendeePodEventArgs() { Id = backgroundChangeEvent.User.Id });
                    break;
                // Only owners handle incoming questions. The count message is sent before
                // ReceiveQuestion, so it adds one to the current count. Example: 3 stored
                // questions gives a count of 4.
                case SocketEventType.AskQuestion:
                    if (IsOwner)
                        {
                            var currentEvent = args.Response.GetResponse().ToObject<AskQuestionEvent>();
                            var currentMessage = currentEvent.Data.Message;
                            MessagingCenter.Send<MeetingsPageViewModel, int>(this, Constants.Messages.QuestionCount, this.AnswerQuestionViewModel.Questions.Count + 1);
                            this.AnswerQuestionViewModel.ReceiveQuestion(currentMessage.User, currentMessage.Question, currentMessage.TimeStamp);
                        }
                    break;
                // Unknown or null event types are only logged.
                default:
                    AnalyticsHelper.JustLog("SocketEventHandlerNotFound", new Dictionary<string, string>() { { "Event", args?.Response?.GetEventType() } });
                    break;
            }
        }

        /// <summary>
        /// Takes a 1-based slide number. Returns null when the number is outside 1 to Slides.Count
        /// and when there is no presentation.
        /// </summary>
        public PresentationSlide GetSlide(int number) {
            if (Presentation != null) {
                // Turns the 1-based number into an index. Example: number 1 reads element 0, and 0
                // or any number above Slides.Count gives null.
                return Presentation.Slides.ElementAtOrDefault(number - 1);
            }
            return null;
        }

        /// <summary>
        /// Runs on the main thread. Turning the camera off removes the local user's own pod
        /// mapping. The page is told either way. When it is on and the page handles ToggleMyCamera,
        /// the media-access and stream events are emitted so others load the stream.
        /// </summary>
        private void toggleCamera(bool state, String attendeeId , int podNumber) {
            Device.BeginInvokeOnMainThread(() => {
                if (state)
                {
                    LiveMeetingsApp.ToastInfo(AppResources.CameraDisabledTitle, AppResources.CameraHostEnabledMessage);
                }
                else
                {
                    LiveMeetingsApp.ToastInfo(AppResources.CameraDisabledTitle, AppResources.CameraHostDisabledMessage);

                    if (AttendeeStreams.ContainsKey(Me.Id))
                    {
                        AttendeeStreams.Remove(Me.Id);
                    }
                }

                if (ToggleMyCamera != null)
                {
                    ToggleMyCamera(this, new ToggleAttendeePodEventArgs() { State = state, Id = attendeeId, PodNumber = podNumber });
                    if (state)
                    {
                        SendAttendeeStreamEvents();
                    }
                }
            });
        }

        /// <summary>
        /// The socket handler is detached and the streams are told to stop before any prompt, so no
        /// further events arrive during teardown. Non-owners who were not blocked see the
        /// host-ended message. Blocked users see the removal message on a posted main-thread
        /// callback. LeaveMeeting follows in both cases.
        /// </summary>
        private async void meetingEnded(bool blocked = false) {
            AnalyticsHelper.JustLog("MeetingEnded", new Dictionary<string, string>() { { "Blocked", blocked.ToString() } });

            RemoveEventHandler();
            MessagingCenter.Send(this, Constants.Messages.KillStreams);
            if (!blocked) {

                if (!IsOwner)
                {
                    await LiveMeetingsApp.Message(AppResources.HostEndedMeeting);
                }

                if (LeaveMeeting != null)
                {
                    LeaveMeeting();
                }
            } else
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await LiveMeetingsApp.Message(AppResources.RemoveParticipant);
                    if (LeaveMeeting != null)
                    {
                        LeaveMeeting();
                    }
                });


                
            }
        }

        /// <summary>
        /// Only emits the end event. Local teardown runs from the MeetingEnd case when that event
        /// is received.
        /// </summary>
        public async void SendEndMeetingEvent() {
            var socketEvent = new EndMeetingEvent(Meeting.Id, Meeting.Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        /// <summary>
        /// Detaches the socket handler, then raises LeaveMeeting. No end or leave event is sent
        /// from here.
        /// </summary>
        public void LeaveThisMeeting() {
            RemoveEventHandler();
            if (LeaveMeeting != null) {
                LeaveMeeting();
            }
        }

        /// <summary>
        /// Has to be called before this instance is dropped. The socket server is app-wide and
        /// would otherwise keep calling this handler.
        /// </summary>
        public void RemoveEventHandler() {
            LiveMeetingsApp.SocketServer.EventReceived -= socketServerEventHandler;
        }

        #region presentations
        /// <summary>
        /// Sends a request for the neighbouring slide only when navigation allows it. SlideNumber
        /// changes only when the server's PresentationSlideChange event comes back. Example: on
        /// slide 4, Previous requests 3.
        /// </summary>
        public void PreviousSlide() {
            if (AllowPreviousSlide) {
                var socketEvent = new PresentationChangeSlideEvent(Meeting.Id, Meeting.Me, (slideNumber - 1));
                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
            }
        }

        public void NextSlide() {
            if (AllowNextSlide) {
                var socketEvent = new PresentationChangeSlideEvent(Meeting.Id, Meeting.Me, (slideNumber + 1));
                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
            }
        }

        /// <summary>
        /// Unlike PreviousSlide and NextSlide, passes the number through without checking
        /// AllowPreviousSlide or AllowNextSlide.
        /// </summary>
        public void SlideByNumber(int slideNumber) {
            var socketEvent = new PresentationChangeSlideEvent(Meeting.Id, Meeting.Me, slideNumber);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        /// <summary>
        /// The slide number and playback position go out with the event. Other clients receive them
        /// through the PresentationVideoPlay and PresentationVideoPause cases.
        /// </summary>
        public void PlayVideoSlide(int slide, double currentTime = 0) {
            var socketEvent = PresentationVideoStateEvent.PlayInstance(Meeting.Id, Meeting.Me, slide, currentTime);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        public void PauseVideoSlide(int slide, double currentTime) {
            var socketEvent = PresentationVideoStateEvent.PauseInstance(Meeting.Id, Meeting.Me, slide, currentTime);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        /// <summary>
        /// Presentation is cleared only when the PresentationEnd event is handled.
        /// </summary>
        public void EndPresentation() {
            var socketEvent = new PresentationEndEvent(Meeting.Id, Meeting.Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }
        #endregion

        #region whiteboard
        /// <summary>
        /// Flips visibility locally and refreshes the palette bindings first, then broadcasts the
        /// new state so other clients follow.
        /// </summary>
        public void ToggleWhiteboard() {
            Meeting.Data.Modules.Whiteboard.Visible = !Meeting.Data.Modules.Whiteboard.Visible;
            OnPropertyChanged("AllowWhiteboard");
            OnPropertyChanged("ShowWhiteboard");
            OnPropertyChanged("ShowWhiteboardPalette");
            var socketEvent = new VisibilityStateEvent(Meeting.Id, Meeting.Me, Meeting.Data.Modules.Whiteboard.Visible);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        /// <summary>
        /// Only emits the draw. It is added to History when the WhiteboardDraw event is handled.
        /// </summary>
        public void DrawWhiteboard(WhiteboardDraw draw) {
            var socketEvent = new WhiteboardDrawEvent(Meeting.Id, Meeting.Me, draw);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        public void UndoWhiteboard() {
            var socketEvent = new WhiteboardUndoEvent(Meeting.Id, Meeting.Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        public void RedoWhiteboard() {
            var socketEvent = new WhiteboardRedoEvent(Meeting.Id, Meeting.Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        public void ClearWhiteboard() {
            var socketEvent = new WhiteboardClearEvent(Meeting.Id, Meeting.Me);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }
        #endregion

        #region camera/audio
        /// <summary>
        /// Emits media access and then stream-loaded, both set to true. SendAttendeeStreamEvents
        /// sends the same pair and is the one toggleCamera uses.
        /// </summary>
        public void SendPresenterStreamEvents() {
            var socketMediaAccessEvent = new ToggleMediaAccessEvent(Meeting.Id, Meeting.Me, true);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketMediaAccessEvent.ToJObject());
            var socketStreamEvent = new ToggleStreamEvent(Meeting.Id, Meeting.Me, true);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketStreamEvent.ToJObject());
        }

        public void SendAttendeeStreamEvents() {
            var socketMediaAccessEvent = new ToggleMediaAccessEvent(Meeting.Id, Meeting.Me, true);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketMediaAccessEvent.ToJObject());
            var socketStreamEvent = new ToggleStreamEvent(Meeting.Id, Meeting.Me, true);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketStreamEvent.ToJObject());
        }

        /// <summary>
        /// The single-argument form applies the mute locally and broadcasts it for the local user.
        /// The two-argument form only sends the event for another known participant, and does
        /// nothing for an unknown id.
        /// </summary>
        public void ToggleAudio(bool mute) {
            MicMuted = mute;
            var socketEvent = new MuteStreamEvent(Meeting.Id, Meeting.Me, mute);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        public void ToggleAudio(bool mute, String participantId) {
            var participant = ParticipantsViewModel.ParticipantById(participantId);
            if (participant != null) {
                var socketEvent = new MuteStreamEvent(Meeting.Id, participant, mute);
                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
            }
        }

        /// <summary>
        /// Pauses local video. Owner and presenter overlays follow the paused state, so a paused
        /// host shows the overlay instead of video.
        /// </summary>
        public void ToggleVideo(bool pause) {
            VideoPaused = pause;
            if (IsOwner) { ShowOwnerOverlay = VideoPaused; }
            if (IsPresenter) { ShowPresenterOverlay = VideoPaused; }
            var socketEvent = new PauseStreamEvent(Meeting.Id, Meeting.Me, pause);
            LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
        }

        /// <summary>
        /// Sends a pause request for another participant. Unknown ids are ignored, and local state
        /// changes only when the TogglePause event comes back.
        /// </summary>
        public void ToggleVideo(bool pause, String participantId) {
            var participant = ParticipantsViewModel.ParticipantById(participantId);
            if (participant != null) {
                var socketEvent = new PauseStreamEvent(Meeting.Id, participant, pause);
                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, socketEvent.ToJObject());
            }
        }

        /// <summary>
        /// Unmutes and unpauses the local user through the notifying setters, then refreshes
        /// AllowCameraControls.
        /// </summary>
        public void ResetCameraControls() {
            MicMuted = false;
            VideoPaused = false;
            OnPropertyChanged("AllowCameraControls");
        }
        #endregion
    }
}
