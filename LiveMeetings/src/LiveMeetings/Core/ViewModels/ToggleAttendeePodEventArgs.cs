/*
 * Event data pairing an on/off State with an attendee's Id, Name and pod number.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class ToggleAttendeePodEventArgs : EventArgs
    {
        public bool State { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int PodNumber { get; set; }
    }
}
