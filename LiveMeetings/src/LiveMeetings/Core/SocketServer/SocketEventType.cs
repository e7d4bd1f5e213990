/*
 * Holds the event names used on the live meeting socket as compile-time constants, so each value
 * is copied into the code that uses it, and assemblies using it must be rebuilt when a value
 * changes. A colon-separated prefix scopes each name: popup panels, participant, meeting, lobby,
 * media-presenter or whiteboard.
 */
namespace Com.BribeRa.LiveMeetings.Core.SocketServer
{
    /// <summary>
    /// Event names for the live socket; each must match the server's event string exactly.
    /// </summary>
    public static class SocketEventType
    {
        /// <summary>
        /// The same "lm" text also begins SubscribeMessage, but the two are separate literals, so
        /// changing one leaves the other as it is.
        /// </summary>
        public const string Application = "lm";
        public const string Subscribe = "subscribe";
        /// <summary>
        /// Format with a meeting id to build the subscription channel, e.g. "42" gives "lm:42".
        /// </summary>
        public const string SubscribeMessage = "lm:{0}";
        /// <summary>
        /// The four chat events share the popup:chat prefix; ToggleChatAccess below uses it too.
        /// </summary>
        public const string ChatClear = "popup:chat:clear";
        public const string ChatSend = "popup:chat:new-message";
        public const string ChatGetMessages = "popup:chat:get-messages";
        public const string ChatBatchMode = "popup:chat:toggle-batch-mode";
        public const string ParticipantJoin = "participant:join";
        public const string ParticipantLeave = "participant:leave";
        public const string ParticipantBlocked = "participant:block";
        public const string MeetingCurrentState = "meeting:current-state";
        public const string MeetingStart = "meeting:start";
        public const string MeetingEnd = "meeting:end";
        /// <summary>
        /// The string starts with "lobby" even though the member name says meeting.
        /// </summary>
        public const string MeetingBackgroundChange = "lobby:background:change";
        /// <summary>
        /// Most toggles use the participant prefix, but ToggleParticipantAccess, ToggleChatAccess
        /// and ToggleQuestionAccess use popup or meeting prefixes, so the member name does not show
        /// the scope.
        /// </summary>
        public const string ToggleCamera = "participant:toggle-camera";
        public const string ToggleMediaAccess = "participant:toggle-media-access";
        public const string ToggleStreamLoaded = "participant:toggle-stream-loaded";
        public const string TogglePause = "participant:toggle-pause";
        public const string ToggleMute = "participant:toggle-mute";
        public const string TogglePresenterChange = "participant:presenter:change";
        public const string ToggleParticipantAccess = "popup:participants:toggle-enabled";
        public const string ToggleChatAccess = "popup:chat:toggle-enabled";
        public const string ToggleQuestionAccess = "meeting:toggle-question-visibility";
        public const string AskQuestion = "meeting:ask-question";
        /// <summary>
        /// This participant event is a different string from MeetingBackgroundChange.
        /// </summary>
        public const string BackgroundChangeEvent = "participant:toggle-background";
        public const string BrowserVisibility = "media-presenter:browser:toggle-visibility";
        /// <summary>
        /// The member name is misspelled; code that refers to it must use that spelling.
        /// </summary>
        public const string BrowserLocation = "media-presenter:browser:location-change";
        /// <summary>
        /// Browser, desktop and presentation events share the media-presenter prefix, and the third
        /// segment names the source.
        /// </summary>
        public const string DesktopStream = "media-presenter:desktop:toggle-stream";
        public const string PresentationStart = "media-presenter:presentation:start";
        public const string PresentationSlideChange = "media-presenter:presentation:change-slide";
        /// <summary>
        /// Video play, pause and seek sit one level deeper, under presentation:video.
        /// </summary>
        public const string PresentationVideoPlay = "media-presenter:presentation:video:play";
        public const string PresentationVideoPause = "media-presenter:presentation:video:pause";
        public const string PresentationVideoSeek = "media-presenter:presentation:video:seek";
        public const string PresentationEnd = "media-presenter:presentation:end";
        public const string WhiteboardVisibility = "whiteboard:toggle-visibility";
        public const string WhiteboardClear = "whiteboard:clear";
        public const string WhiteboardDraw = "whiteboard:draw";
        public const string WhiteboardUndo = "whiteboard:undo";
        public const string WhiteboardRedo = "whiteboard:redo";
        /// <summary>
        /// ValidateOwner uses the meeting prefix but is kept apart from the other meeting events.
        /// </summary>
        public const string ValidateOwner = "meeting:validate-owner";
    }
}
