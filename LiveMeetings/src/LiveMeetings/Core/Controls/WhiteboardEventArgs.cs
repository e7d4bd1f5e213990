/*
 * Passes one whiteboard drawing event to handlers as EventArgs.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using System;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
  public class WhiteboardEventArgs : EventArgs
  {
    public WhiteboardDraw WhiteboardEvent { get; set; }
  }
}
