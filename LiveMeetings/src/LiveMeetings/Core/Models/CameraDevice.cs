/*
 * Rear is 0 here, the reverse of CameraDirection; MarkerType lists the drawing tools.
 */
namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public enum CameraDevice
    {
        Rear = 0,
        Front = 1,
    }

    public enum MarkerType
    {
        Line = 0,
        Highlighter = 1,
        Eraser = 2,
    }
}
