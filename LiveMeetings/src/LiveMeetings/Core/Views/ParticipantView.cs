/*
 * Stacks four full-size children in an AbsoluteLayout: a placeholder image, the ParticipantStream,
 * a second copy of the image used as the overlay, and the name along the top. Bindable properties
 * copy their values into these children when they change. Mute and Paused are plain properties
 * that forward to the stream. Init, Stop, Release and OrientationChange pass straight through to
 * the stream, so the owning page decides when each lifecycle step runs.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    /// <summary>
    /// Plays another participant's stream, with their name over it; the overlay covers the video
    /// while it is paused or ShowOverlay is set.
    /// </summary>
    public class ParticipantView : ContentView
    {
        public static readonly BindableProperty ParticipantNameProperty = BindableProperty.Create(
            nameof(ParticipantName), typeof(string), typeof(ParticipantView), "",
            propertyChanged: (bindable, oldValue, newValue) => ((ParticipantView)bindable).name.Text = (string)newValue);

        public static readonly BindableProperty InviteHashProperty = BindableProperty.Create(
            nameof(InviteHash), typeof(string), typeof(ParticipantView), "",
            propertyChanged: (bindable, oldValue, newValue) => ((ParticipantView)bindable).stream.InviteHash = (string)newValue);

        /// <summary>
        /// ShowOverlay and Paused both write overlay.IsVisible, so whichever was set last wins:
        /// unpausing hides the overlay even while ShowOverlay is true.
        /// </summary>
        public static readonly BindableProperty ShowOverlayProperty = BindableProperty.Create(
            nameof(ShowOverlay), typeof(bool), typeof(ParticipantView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ParticipantView)bindable).overlay.IsVisible = (bool)newValue);

        public static readonly BindableProperty AllowControlsProperty = BindableProperty.Create(
            nameof(AllowControls), typeof(bool), typeof(ParticipantView), false);

        /// <summary>
        /// Each view owns its own stream; StreamConnected and the lifecycle methods all act on this
        /// instance.
        /// </summary>
        private readonly ParticipantStream stream = new ParticipantStream();
        private readonly CachedImage overlay = new CachedImage { Source = "video_pod_overlay", Aspect = Aspect.Fill, IsVisible = false };
        private readonly Label name = new Label { FontSize = 10, TextColor = Color.White, LineBreakMode = LineBreakMode.TailTruncation };
        /// <summary>
        /// These fields only record what was last set through Mute and Paused; they are never read
        /// back from the stream.
        /// </summary>
        private bool mute;
        private bool paused;

        /// <summary>
        /// Set by the page: what a host's mute or pause of this participant sends.
        /// </summary>
        public Action<bool> MuteAction;
        public Action<bool> PauseAction;

        /// <summary>
        /// Re-raised from the stream's event with this view as sender.
        /// </summary>
        public event EventHandler StreamConnected;

        public string ParticipantName
        {
            get { return (string)GetValue(ParticipantNameProperty); }
            set { SetValue(ParticipantNameProperty, value); }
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

        public bool AllowControls
        {
            get { return (bool)GetValue(AllowControlsProperty); }
            set { SetValue(AllowControlsProperty, value); }
        }

        public bool Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                stream.Mute(mute);
            }
        }

        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                // Setting Paused to true shows the overlay over the video and pauses the stream;
                // false hides it and resumes.
                overlay.IsVisible = paused;
                stream.Pause(paused);
            }
        }

        public ParticipantView()
        {
            stream.StreamConnected += (sender, args) => StreamConnected?.Invoke(this, args);
            var layout = new AbsoluteLayout();
            // Children added later are drawn on top, so the layers run placeholder, video,
            // overlay, name.
            layout.Children.Add(new CachedImage { Source = "video_pod_overlay", Aspect = Aspect.Fill }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(stream, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(overlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Only the width is proportional: the name sits at absolute 0,0, spans the full width
            // and takes its natural height.
            layout.Children.Add(name, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.WidthProportional);
            Content = layout;
        }

        public void Init()
        {
            stream.Init();
        }

        public void Stop()
        {
            stream.Stop();
        }

        public void Release()
        {
            stream.Release();
        }

        public void OrientationChange()
        {
            stream.OrientationChanged();
        }
    }
}
