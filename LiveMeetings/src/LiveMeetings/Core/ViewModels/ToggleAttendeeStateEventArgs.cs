/*
 * Event data pairing an attendee Id with an on/off State.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class ToggleAttendeeStateEventArgs : EventArgs
    {
        public string Id { get; set; }
        public bool State { get; set; }
    }
}
