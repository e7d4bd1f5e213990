/*
 * Wraps a participant stream control in a Xamarin.Forms view with mute, pause and camera-switch
 * controls. Each tap handler toggles a property, and the setter applies the change to
 * ParticipantStream and to the overlay or indicator visibility. The handler then passes the new
 * value to the owner's callback. Bindable properties forward the participant name to the Name
 * label, the invite hash to the stream and the overlay flag to Overlay. Connection events from the
 * stream are re-raised by this view, and its audio level readings drive the audio indicator.
 */
#pragma warning disable CC0133
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    public partial class HostView : ContentView
    {
        /// <summary>
        /// These fields hold the last value set through the properties below; they are not read
        /// back from the stream.
        /// </summary>
        private bool paused = false;
        private bool mute = false;
        private CameraDirection direction = CameraDirection.Front;

        /// <summary>
        /// Owner-supplied callbacks. Each receives the state after a tap has already applied it,
        /// and a null callback is skipped.
        /// </summary>
        public Action<bool> MuteAction;
        public Action<bool> PauseAction;
        public Action<CameraDirection> SwitchCameraAction;
        public string ParticipantName { 
            get { return (string) GetValue(ParticipantNameProperty);}
            set { SetValue(ParticipantNameProperty, value);}
        }
        public string InviteHash
        {
            get { return (string)GetValue(InviteHashProperty); }
            set { SetValue(InviteHashProperty, value); }
        }
        public bool ShowOverlay
        {
            get { return (bool)GetValue(ShowOverlayProperty); }
            set { SetValue(ShowOverlayProperty, value); }
        }
        public bool Paused { 
            get { return paused;}
            set { paused = value;
                // Overlay is also driven by ShowOverlay, so whichever of the two was set last
                // decides its visibility.
                Overlay.IsVisible = paused;
                ParticipantStream.ToggleVideo(paused);
            }
        }
        public bool Mute {
            get { return mute; } 
            set { mute = value;
                // Muting hides the indicator at once. Unmuting leaves it hidden until the next
                // audio level reading above 0.1 shows it again.
                if (mute)
                {
                    AudioIndicator.IsVisible = false;
                }
                ParticipantStream.ToggleAudio(mute);
            }
        }
        public CameraDirection Direction {
            get { return direction; }
            set { direction = value;
                // The stream update is queued to the main thread from a background task, so it
                // lands after this setter returns. It reads the field when it runs, so rapid
                // toggles apply the latest direction.
                Task.Run(() =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        ParticipantStream.CameraDirection = direction;
                    });
                });
            }

        }

        public HostView()
        {
            InitializeComponent();
            
            // Re-raises the event with this view as sender, so subscribers see the HostView rather
            // than the inner stream.
            ParticipantStream.StreamConnected += (sender, args) => { StreamConnected?.Invoke(this, args); };
            // The indicator shows only for levels strictly above 0.1: a reading of 0.1 hides it
            // and 0.15 shows it.
            ParticipantStream.AudioLevel += (sender, args) => { AudioIndicator.IsVisible = args > 0.1f; };
        }

        public event EventHandler StreamConnected;
        public event EventHandler<float> AudioLevel;
        private int TouchTimerSeconds = 5;
        private DateTime TouchTimer = DateTime.Now;

        public void Start()
        {
            ParticipantStream.Start();
        }
        public void Stop()
        {
            ParticipantStream.Stop();
        }

        public void OrientationChange()
        {
            ParticipantStream.OrientationChanged();
        }

        private void OnViewTapped(object sender, EventArgs args)
        {
        }

        private void FadeOutControls()
        {
             Device.BeginInvokeOnMainThread(async () => {

                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                }
                else if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                }

            });
        }

        private void OnMuteTapped(object sender, EventArgs args)
        {
            resetTimer();
            // Toggling through the property runs its side effects before the callback sees the new
            // value.
            Mute = !Mute;
            MuteAction?.Invoke(Mute);
        }

        private void OnPauseTapped(object sender, EventArgs args)
        {
            resetTimer();
            Paused = !Paused;
            PauseAction?.Invoke(Paused);
        }

        private void OnSwitchCameraTapped(object sender, EventArgs args)
        {
            resetTimer();
            // Front becomes Rear, and any other direction becomes Front.
            Direction = CameraDirection.Front.Equals(Direction) ? CameraDirection.Rear : CameraDirection.Front;
            SwitchCameraAction?.Invoke(Direction);
        }

        /// <summary>
        /// Switches the camera as if the control were tapped, including the timer reset and
        /// callback, and returns the new direction. Passing null args is fine because the handler
        /// ignores them.
        /// </summary>
        public CameraDirection SwitchCameraDirection()
        {
            OnSwitchCameraTapped(this, null);
            return Direction;
        }

        private void resetTimer()
        {
            // Records the time of the latest control tap.
            TouchTimer = DateTime.Now;
        }

        #region Bindable Properties
        public static readonly BindableProperty ParticipantNameProperty = BindableProperty.Create(
            propertyName: "ParticipantName",
            returnType: typeof(string),
            declaringType: typeof(HostView),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnParticipantNameChanged
        );
        public static readonly BindableProperty InviteHashProperty = BindableProperty.Create(
            propertyName: "InviteHash",
            returnType: typeof(string),
            declaringType: typeof(HostView),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnInviteHashChanged
        );
        /// <summary>
        /// Copies the bound name straight into the Name label.
        /// </summary>
        static void OnParticipantNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HostView view = (HostView)bindable;
            view.Name.Text = (string)newValue;
        }
        static void OnInviteHashChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HostView view = (HostView)bindable;
            // Hands the new invite hash to the stream control.
            view.ParticipantStream.InviteHash = (string)newValue;
        }

        public static readonly BindableProperty ShowOverlayProperty = BindableProperty.Create(
            propertyName: "ShowOverlay",
            returnType: typeof(bool),
            declaringType: typeof(HostView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnShowOverlayChanged
        );
        static void OnShowOverlayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HostView view = (HostView)bindable;
            view.Overlay.IsVisible = (bool)newValue;
        }

        #endregion
    }
}
