/*
 * Event payload that hands handlers a single settable URL string.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class BrowserLocationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
