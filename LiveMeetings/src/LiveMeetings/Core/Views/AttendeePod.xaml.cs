/*
 * Wraps an AttendeeStream control in a view that shows one attendee's video with a name label, an
 * overlay and mute, pause and camera-switch controls. Bindable properties push their values
 * straight into child controls: the name into the label, the overlay flag into the overlay, and
 * the invite hash into the stream, which is then started. Tap handlers flip the Mute, Paused and
 * Direction properties, whose setters forward the new state to the stream, and then report it
 * through the matching public Action callback. Stream events are relayed outward: connection as
 * StreamConnected, and a publish failure as an error message, an analytics record and
 * PublishFailed.
 */
using Com.BribeRa.LiveMeetings.Core.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttendeePod : ContentView
    {
        /// <summary>
        /// Pushed into the Name label by OnAttendeeNameChanged; the empty default raises no change
        /// callback, so the label is untouched until a different value is set.
        /// </summary>
        public readonly static BindableProperty AttendeeNameProperty = BindableProperty.Create(
            nameof(AttendeeName), 
            typeof(string), 
            typeof(AttendeePod), 
            defaultValue: "", 
            propertyChanged: OnAttendeeNameChanged);

        /// <summary>
        /// Drives Overlay visibility; the Paused setter writes the same visibility, so whichever of
        /// the two is set last decides it.
        /// </summary>
        public readonly static BindableProperty ShowOverlayProperty = BindableProperty.Create(
            nameof(ShowOverlay),
            typeof(bool),
            typeof(AttendeePod),
            defaultValue: false,
            propertyChanged: OnShowOverlayChanged);

        public readonly static BindableProperty AllowControlsProperty = BindableProperty.Create(
            nameof(AllowControls),
            typeof(bool),
            typeof(AttendeePod),
            defaultValue: false,
            propertyChanged: OnAllowControlsChanged);

        /// <summary>
        /// Each new hash is handed to the stream, which is then started, via OnInviteHashChanged;
        /// setting the same value again raises no change.
        /// </summary>
        public readonly static BindableProperty InviteHashProperty = BindableProperty.Create(
            nameof(InviteHash),
            typeof(string),
            typeof(AttendeePod),
            defaultValue: "",
            propertyChanged: OnInviteHashChanged);

        /// <summary>
        /// Backing fields for Paused, Mute and Direction, which are plain properties, so their
        /// setters raise no property-changed notice for bindings.
        /// </summary>
        private bool paused = false;
        private bool mute = false;
        private CameraDirection direction;

        /// <summary>
        /// Each is called after a tap or SwitchCameraDirection has already applied the new state,
        /// with that new value; left null, nothing is notified.
        /// </summary>
        public Action<bool> MuteAction;
        public Action<bool> PauseAction;
        public Action<CameraDirection> SwitchCameraAction;

        public string AttendeeName
        {
            get { return (string)GetValue(AttendeeNameProperty); }
            set { SetValue(AttendeeNameProperty, value); }
        }

        public bool ShowOverlay
        {
            get { return (bool)GetValue(ShowOverlayProperty); }
            set { SetValue(ShowOverlayProperty, value); }
        }

        public bool AllowControls
        {
            get { return (bool)GetValue(AllowControlsProperty); }
            set { SetValue(AllowControlsProperty, value); }
        }

        public string InviteHash
        {
            get { return (string)GetValue(InviteHashProperty); }
            set { SetValue(InviteHashProperty, value); }
        }

        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                // The overlay shows while paused and hides on resume, overriding whatever
                // ShowOverlay last set.
                Overlay.IsVisible = paused;
                AttendeeStream.ToggleVideo(paused);
            }
        }

        public bool Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                // Muting hides the audio indicator at once; unmuting leaves it hidden until the
                // next AudioLevel event above the threshold shows it again.
                if (mute)
                {
                    AudioIndicator.IsVisible = false;
                }
                AttendeeStream.ToggleAudio(mute);
            }
        }

        public CameraDirection Direction 
        {
            get { return direction; }
            set
            {
                direction = value;
                AttendeeStream.CameraDirection = direction;
            }
        }

        public event EventHandler StreamConnected;
        public event EventHandler PublishFailed;

        public AttendeePod()
        {
            InitializeComponent();

            // Relayed with this pod as sender, so listeners deal with the pod rather than the
            // inner stream.
            AttendeeStream.StreamConnected += (s, args) => StreamConnected?.Invoke(this, args);
            AttendeeStream.AudioLevel += (s, args) => 
            {
                // The indicator shows only above a level of 0.1: a level of 0.05 hides it, 0.2
                // shows it.
                AudioIndicator.IsVisible = args > 0.1f;
            };
            AttendeeStream.PublishFailed += (s, e) => 
            {
                // A failure is reported in this order: an error message with device and error
                // details, an analytics event with the same fields, then PublishFailed with empty
                // EventArgs.
                LiveMeetingsApp.Error(
                    $"Your video stream could not be published to the Live Meetings server." +
                    $"\n\nDevice: {e.Device}" +
                    $"\nError: {e.ErrorName}" +
                    $"\nMessage: {e.Message}" +
                    $"\nErrorMessage: {e.ErrorMessage}");

                global::LiveMeetings.Analytics.AnalyticsHelper.Track("PublishErrorWithDevice", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Error", e.ErrorName },
                    { "Message", e.Message },
                    { "Device",  e.Device },
                });

                PublishFailed?.Invoke(this, new EventArgs());
            };
        }

        public void Start()
        {
            AttendeeStream.Start();
        }

        public void Stop()
        {
            AttendeeStream.Stop();
        }

        public void OrientationChange()
        {
            AttendeeStream.OrientationChanged();
        }

        private void OnMuteTapped(object sender, EventArgs args)
        {
            // The setter runs first, so the stream is updated before MuteAction receives the new
            // value.
            Mute = !Mute;
            MuteAction?.Invoke(Mute);
        }

        private void OnPauseTapped(object sender, EventArgs args)
        {
            Paused = !Paused;
            PauseAction?.Invoke(Paused);
        }

        private void OnSwitchCameraTapped(object sender, EventArgs args)
        {
            // Front becomes Rear; any other value becomes Front.
            Direction = Direction == CameraDirection.Front ? CameraDirection.Rear : CameraDirection.Front;
            SwitchCameraAction?.Invoke(Direction);
        }

        /// <summary>
        /// Switches the camera in code through the tap handler, so SwitchCameraAction fires as for
        /// a tap, and returns the direction after the switch.
        /// </summary>
        public CameraDirection SwitchCameraDirection()
        {
            OnSwitchCameraTapped(this, null);
            return Direction;
        }

        private static void OnAttendeeNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttendeePod pod = (AttendeePod)bindable;
            pod.Name.Text = (string)newValue;
        }

        private static void OnShowOverlayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttendeePod pod = (AttendeePod)bindable;
            pod.Overlay.IsVisible = (bool)newValue;
        }

        private static void OnAllowControlsChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnInviteHashChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttendeePod pod = (AttendeePod)bindable;
            pod.AttendeeStream.InviteHash = (string)newValue;
            // The stream is started on every hash change, even if Start was already called.
            pod.AttendeeStream.Start();
        }
    }
}
