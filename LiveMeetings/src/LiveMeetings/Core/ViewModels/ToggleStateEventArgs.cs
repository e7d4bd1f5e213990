/*
 * Event data carrying one bool State, set at construction and changeable later.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class ToggleStateEventArgs : EventArgs
    {
        public bool State { get; set; }

        public ToggleStateEventArgs(bool state)
        {
            State = state;
        }
    }
}
