/*
 * A shared control for publishing the local camera and microphone. Page code calls Start, Stop,
 * ToggleVideo, ToggleAudio and OrientationChanged, and each forwards to an action that the
 * platform renderer assigns. The renderer reports back through StreamConnectedAction,
 * AudioLevelAction and PublishFailedAction, which raise the matching events. IsPublishing is the
 * state they share: Start sets it, while Stop and a reported failure clear it.
 */
using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
    /// <summary>
    /// Carries the failure details that the renderer hands to PublishFailedAction; every field is a
    /// plain settable string.
    /// </summary>
    public class PublishFailedEventArgs : EventArgs
    {
        public string Device { get; set; }

        public string ErrorName { get; set; }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Publishes this device's camera and microphone. The platform renderer assigns the actions and
    /// reports back through the *Action methods, as it does for ParticipantStream.
    /// </summary>
    public class OpenTokStreamer : AbsoluteLayout
    {
        /// <summary>
        /// The camera defaults to Front until a value is set or bound.
        /// </summary>
        public static readonly BindableProperty CameraDirectionProperty = BindableProperty.Create("CameraDirection", typeof(CameraDirection), typeof(OpenTokStreamer), CameraDirection.Front);
        public static readonly BindableProperty InviteHashProperty = BindableProperty.Create("InviteHash", typeof(string), typeof(OpenTokStreamer), "");
        public event EventHandler StreamConnected;
        public event EventHandler<float> AudioLevel;
        public event EventHandler<PublishFailedEventArgs> PublishFailed;

        /// <summary>
        /// Only Start, Stop and PublishFailedAction change it, so outside code can read it but not
        /// set it.
        /// </summary>
        public bool IsPublishing { get; private set; }

        public CameraDirection CameraDirection
        {
            get { return (CameraDirection)GetValue(CameraDirectionProperty); }
            set { SetValue(CameraDirectionProperty, value); }
        }

        public string InviteHash
        {
            get { return (string)GetValue(InviteHashProperty); }
            set { SetValue(InviteHashProperty, value); }
        }

        /// <summary>
        /// Calling a method whose action is null does nothing but keep IsPublishing.
        /// </summary>
        public Action StartAction;
        public Action StopAction;
        public Action OrientationChange;
        public Action<bool> ToggleVideoAction;
        public Action<bool> ToggleAudioAction;

        public void Start()
        {
            // A second Start while publishing is ignored, so StartAction never runs twice in a
            // row. The flag is set before the action runs, so a Start from inside the action
            // returns at once.
            if (StartAction != null && !IsPublishing)
            {
                IsPublishing = true;
                StartAction();
            }
        }

        public void Stop()
        {
            // The flag is cleared even when no StopAction is assigned, so a later Start can
            // publish again.
            IsPublishing = false;
            StopAction?.Invoke();
        }

        public void OrientationChanged()
        {
            OrientationChange?.Invoke();
        }

        /// <summary>
        /// True stops sending video.
        /// </summary>
        public void ToggleVideo(bool paused)
        {
            ToggleVideoAction?.Invoke(paused);
        }

        /// <summary>
        /// True stops sending audio.
        /// </summary>
        public void ToggleAudio(bool muted)
        {
            ToggleAudioAction?.Invoke(muted);
        }

        public void StreamConnectedAction()
        {
            StreamConnected?.Invoke(this, EventArgs.Empty);
        }

        public void AudioLevelAction(float audioLevel)
        {
            AudioLevel?.Invoke(this, audioLevel);
        }

        public void PublishFailedAction(PublishFailedEventArgs args)
        {
            // A failure clears the flag before the event is raised, so handlers already see
            // IsPublishing as false and can call Start to retry.
            IsPublishing = false;
            PublishFailed?.Invoke(this, args);
        }
    }
}
