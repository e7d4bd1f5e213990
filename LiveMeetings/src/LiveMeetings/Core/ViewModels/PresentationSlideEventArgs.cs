/*
 * Event data for a slide change: a slide number plus Start and End flags, which both constructors
 * set to false.
 */
using System;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class PresentationSlideEventArgs : EventArgs
    {
        public bool Start { get; set; }
        public bool End { get; set; }
        public int SlideNumber { get; set; }

        /// <summary>
        /// SlideNumber keeps its default of zero here.
        /// </summary>
        public PresentationSlideEventArgs()
        {
            Start = false;
            End = false;
        }

        public PresentationSlideEventArgs(int slideNumber)
        {
            Start = false;
            End = false;
            SlideNumber = slideNumber;
        }
    }
}
