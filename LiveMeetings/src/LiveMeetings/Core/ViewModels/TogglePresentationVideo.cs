/*
 * Event data with Play, Pause and Seek flags plus a playback position in currentTime.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class TogglePresentationVideo : EventArgs
    {
        public bool Play { get; set; }
        public bool Pause { get; set; }
        public bool Seek { get; set; }
        public double currentTime { get; set; }
    }
}
