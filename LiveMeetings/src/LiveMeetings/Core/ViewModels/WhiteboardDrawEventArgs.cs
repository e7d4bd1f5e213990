/*
 * Event data wrapping one WhiteboardDraw model for handlers.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Models;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class WhiteboardDrawEventArgs : EventArgs
    {
        public WhiteboardDraw Draw { get; set; }
    }
}
