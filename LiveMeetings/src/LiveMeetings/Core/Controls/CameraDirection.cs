/*
 * Camera enum with Front 0 and Rear 1, plus the whiteboard event delegate.
 */
namespace Com.BribeRa.LiveMeetings.Core.Controls
{
    public enum CameraDirection
    {
        Front = 0,
        Rear = 1,
    }

    public delegate void WhiteboardEventHandler(object sender, WhiteboardEventArgs args);
}
