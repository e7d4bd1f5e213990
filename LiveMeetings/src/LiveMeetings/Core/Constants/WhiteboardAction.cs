/*
 * Lowercase action names for whiteboard operations: drawing, clearing, undo and redo, and the
 * eraser, marker and highlighter tools.
 */
namespace Com.BribeRa.LiveMeetings.Core.Constants
{
    public static class WhiteboardAction
    {
        public const string Draw = "draw";
        public const string Clear = "clear";
        public const string Redo = "redo";
        public const string Undo = "undo";
        public const string Eraser = "eraser";
        public const string Marker = "marker";
        public const string Highlighter = "highlighter";
    }
}
