/*
 * Delegate types for view-model events: browser location, slide changes, meeting start, presenter
 * changes, attendee mute, pause and pod toggles, presentation video, generic state toggles and
 * whiteboard drawing. Nine of the twelve pass a sender and an event-args object; the three
 * parameterless ones signal an occurrence without data.
 */
namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public delegate void BrowserLocationEventHandler(object sender, BrowserLocationEventArgs args);

    public delegate void ChangeSlideEventHandler(object sender, PresentationSlideEventArgs args);

    public delegate void MeetingStartEventHandler();

    public delegate void PresenterSetEventHandler(object sender, PresenterSetEventArg args);

    public delegate void PresenterToggledEventHandler();

    public delegate void StartPresenterStream();

    /// <summary>
    /// Mute and pause share ToggleAttendeeStateEventArgs.
    /// </summary>
    public delegate void ToggleAttendeeMuteEventHandler(object sender, ToggleAttendeeStateEventArgs args);

    public delegate void ToggleAttendeePauseEventHandler(object sender, ToggleAttendeeStateEventArgs args);

    public delegate void ToggleAttendeePodEventHandler(object sender, ToggleAttendeePodEventArgs args);

    public delegate void TogglePresentationVideoEventHandler(object sender, TogglePresentationVideo args);

    public delegate void ToggleStateEventHandler(object sender, ToggleStateEventArgs args);

    public delegate void WhiteboardDrawEventHandler(object sender, WhiteboardDrawEventArgs args);
}
