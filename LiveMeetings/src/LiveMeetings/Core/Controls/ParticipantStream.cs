using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{

    /// <summary>
    /// The control adds no playback logic of its own: each public method forwards to a delegate
    /// field that is null unless assigned, and does nothing while it is null.
    /// </summary>
    public class ParticipantStream : AbsoluteLayout
    {
        /// <summary>
        /// Both bindable properties default to an empty string, not null.
        /// </summary>
        public static readonly BindableProperty UrlSourceProperty = BindableProperty.Create("UrlSource", typeof(string), typeof(ParticipantStream), "");
        public static readonly BindableProperty InviteHashProperty = BindableProperty.Create("InviteHash", typeof(string), typeof(ParticipantStream), "");
        public event EventHandler StreamConnected;
        public event EventHandler<float> AudioLevel;
        /// <summary>
        /// Init uses this flag as a guard; Stop and Release clear it, so Init can run InitAction
        /// again afterwards.
        /// </summary>
        public bool IsPlaying { get; set; }

        public string UrlSource
        {
            get { return (string)GetValue(UrlSourceProperty); }
            set { SetValue(UrlSourceProperty, value); }
        }

        public string InviteHash
        {
            get { return (string)GetValue(InviteHashProperty); }
            set { SetValue(InviteHashProperty, value); }
        }
        public Action InitAction;
        public Action StopAction;
        public Action ReleaseAction;
        public Action OrientationChange;
        public Action<bool> MuteAction;
        public Action<bool> PauseAction;
        public ParticipantStream()
        {

        }


        /// <summary>
        /// InitAction runs only when it is assigned and IsPlaying is false, so a second call before
        /// Stop or Release does nothing; with no InitAction, IsPlaying stays false.
        /// </summary>
        public void Init()
        {
            if (InitAction != null && !IsPlaying)
            {
                IsPlaying = true;
                InitAction();
            }

        }

        /// <summary>
        /// The flag is cleared before the delegate check, so Stop resets IsPlaying even when
        /// StopAction is null.
        /// </summary>
        public void Stop()
        {
            IsPlaying = false;
            if (StopAction != null)
            {
                StopAction();
            }


        }

        public void OrientationChanged()
        {
            if (OrientationChange != null)
            {
                OrientationChange();
            }

        }



        public void Release()
        {
            IsPlaying = false;
            if (ReleaseAction != null)
            {
                ReleaseAction();
            }


        }

        public void Mute(bool mute)
        {
            if (MuteAction != null)
            {
                MuteAction(mute);
            }

        }

        public void Pause(bool pause)
        {
            if (PauseAction != null)
            {
                PauseAction(pause);
            }

        }

        /// <summary>
        /// Raises StreamConnected with this control as the sender.
        /// </summary>
        public void StreamConnectedAction()
        {
            StreamConnected?.Invoke(this, new EventArgs());
        }



        /// <summary>
        /// Passes the given level through unchanged to AudioLevel subscribers.
        /// </summary>
        public void AudioLevelAction(float audioLevel)
        {
            AudioLevel?.Invoke(this, audioLevel);
        }
    }
}
