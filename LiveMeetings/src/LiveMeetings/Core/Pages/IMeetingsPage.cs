/*
 * Contract for meeting pages to release meeting state on exit, plus delegates for stream shutdown,
 * leaving and meeting selection, and the StartPage choice.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public interface IMeetingsPage
    {
        void CleanupMeetingForExit();
    }

    public delegate void KillStreamsAction();

    public delegate void LeaveMeetingHandler();

    public delegate void MeetingChangeEventHandler(object sender, EventArgs args);

    public delegate void MeetingSelectedHandler(object sender, MeetingEventArgs args);

    public enum StartPage
    {
        MyMeetings = 0,
        Settings = 1,
    }
}
