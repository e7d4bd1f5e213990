/*
 * Date-range event delegate and the dialog placement choice, top or center.
 */
namespace Com.BribeRa.LiveMeetings.Core.Views
{
    public delegate void DateRangeEventHandler(object sender, DateRangeEventArgs args);

    public enum DialogPosition
    {
        Top = 0,
        Center = 1,
    }
}
