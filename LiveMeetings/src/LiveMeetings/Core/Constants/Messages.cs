/*
 * Message names passed between parts of the app for meeting start, panel toggles, the question
 * count, stream shutdown and pause and resume.
 */
namespace Com.BribeRa.LiveMeetings.Core.Constants
{
    public static class Messages
    {
        public const string MeetingStart = "MeetingStart";
        public const string ChatToggled = "ChatToggled";
        /// <summary>
        /// The value differs from the field name, so subscribe through the constant.
        /// </summary>
        public const string WhiteboardPaletteToggled = "PaletteToggled";
        public const string ParticipantsToggled = "ParticipantsToggled";
        public const string QuestionsToggled = "QuestionsToggled";
        public const string QuestionCount = "QuestionsCount";
        public const string KillStreams = "KillStreams";
        public const string AppPausing = "AppPausing";
        public const string AppResuming = "AppResuming";
    }
}
