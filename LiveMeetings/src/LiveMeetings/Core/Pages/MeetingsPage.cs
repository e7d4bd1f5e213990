/*
 * Runs the page for one live meeting: it builds a MeetingsPageViewModel from the given Meeting and
 * turns the view model's events and MessagingCenter messages into start, stop, show and hide calls
 * on the owner, presenter and attendee video views, the slide player, the shared browser and the
 * whiteboard. The start sequence (owner video, presenter video, attendee stream check) runs either
 * when the view model raises MeetingStart or from OnAppearing, and the shared `initialized` flag
 * stops it from running twice. Most view model handlers dispatch to the main thread before
 * touching views. AttendeePods links participant ids to their on-screen pods for background
 * restarts, presenter switches and orientation changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using FFImageLoading.Forms;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Views;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class MeetingsPage : OrientationAwarePage, IMeetingsPage
    {
        /// <summary>
        /// Created once in the constructor and also used as the page's BindingContext.
        /// </summary>
        MeetingsPageViewModel ViewModel;
        /// <summary>
        /// Keyed by participant id, the same values compared against Meeting.Data.Owner and
        /// Meeting.Data.Presenter; TogglePresenterVideo removes the presenter's entry when that pod
        /// is taken off the grid.
        /// </summary>
        Dictionary<string, Views.ParticipantView> AttendeePods = new Dictionary<string, Views.ParticipantView>();
        ToolbarItem questionsToolbarItem;

        public event LeaveMeetingHandler LeaveMeeting;

        /// <summary>
        /// Set by whichever start path runs first: the MeetingStart handler or OnAppearing.
        /// </summary>
        bool initialized = false;

        public MeetingsPage(Meeting meeting)
        {
            // Must come first, because the named views subscribed to below (OwnerStream,
            // HostStream, UserPod, FlexGrid and so on) are created by it.
            InitializeComponent();

            this.ViewModel = new MeetingsPageViewModel(meeting);
            // Restarts both the owner and presenter views on the main thread whenever the view
            // model asks for the presenter stream.
            ViewModel.StartPresenterStream += () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.StartOwnerVideo();
                    this.StartPresenterVideo();
                });
            };

            // Once a stream view connects, it recomputes its orientation-dependent layout and
            // FlexGrid is forced to lay out again, so the newly sized video is placed; the next
            // four handlers do the same for their own views.
            OwnerStream.StreamConnected += (object sender, EventArgs args) =>
            {
                this.OwnerStream.OrientationChange();
                this.FlexGrid.ForceLayout();
            };

            OwnerVideo.StreamConnected += (object sender, EventArgs args) =>
            {
                this.OwnerVideo.OrientationChange();
                this.FlexGrid.ForceLayout();
            };

            HostStream.StreamConnected += (object sender, EventArgs args) =>
            {
                this.HostStream.OrientationChange();
                this.FlexGrid.ForceLayout();
            };

            HostVideo.StreamConnected += (object sender, EventArgs args) =>
            {
                this.HostVideo.OrientationChange();
                this.FlexGrid.ForceLayout();
            };

            UserPod.StreamConnected += (object sender, EventArgs args) =>
            {
                this.UserPod.OrientationChange();
                this.FlexGrid.ForceLayout();
            };

            // When the user's own pod cannot publish, the pod is stopped and hidden rather than
            // left showing a dead stream.
            UserPod.PublishFailed += (object sender, EventArgs args) =>
            {
                this.UserPod.Stop();
                this.UserPod.IsVisible = false;
            };

            // Forwards the view model's leave request to the page's LeaveMeeting subscribers; with
            // no subscriber it does nothing.
            ViewModel.LeaveMeeting += () =>
            {
                if (LeaveMeeting != null)
                {
                    LeaveMeeting();
                }
            };

            ViewModel.MeetingStart += () =>
            {
                // The start sequence has run, so appearing again does not run it once more.
                initialized = true;
                this.StartOwnerVideo();
                this.StartPresenterVideo();
                ViewModel.CheckForAttendeeStreams();
            };

            ViewModel.PresenterToggled += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.TogglePresenterVideo();
                    this.Whiteboard.AllowEdit = ViewModel.AllowWhiteboard;
                });
            };

            // Restarts the video view of whoever changed background, with a 500 ms gap between
            // Stop and Init. Owner is checked before presenter, so when one id is both, only
            // OwnerVideo restarts; an id matching none of the three cases is ignored.
            ViewModel.BackgroundChanged += (object sender, ToggleAttendeePodEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (object.Equals(e.Id, ViewModel.Meeting.Data.Owner))
                    {
                        Console.WriteLine("bg change for owner: " + e.Id);
                        OwnerVideo.Stop();
                        await Task.Delay(500);
                        OwnerVideo.Init();
                    }
                    else if (object.Equals(e.Id, ViewModel.Meeting.Data.Presenter))
                    {
                        Console.WriteLine("bg change for presenter: " + e.Id);

                        HostVideo.Stop();
                        await Task.Delay(500);
                        HostVideo.Init();
                    }
                    else if (AttendeePods.ContainsKey(e.Id))
                    {
                        var attendee = AttendeePods[e.Id];
                        Console.WriteLine("bg change for attendee: " + e.Id);

                        attendee.Stop();
                        await Task.Delay(500);
                        attendee.Init();
                    }
                });

            };

            // These run before BindingContext is assigned and before the toolbar, host stream and
            // attendee setup below.
            setupBrowserEvents();
            setupDesktopStreamEvents();
            setupPresentationEvents();
            setupWhiteboardEvents();

            // Both the meetings view model and the answer view model publish counts under the same
            // message, and both feed questionCount.
            MessagingCenter.Subscribe<MeetingsPageViewModel, int>(this, Messages.QuestionCount, (sender, count) => {
                this.questionCount(count);
            });

            MessagingCenter.Subscribe<AnswerQuestionViewModel, int>(this, Messages.QuestionCount, (sender, count) => {
                this.questionCount(count);
            });

            MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.KillStreams, this.killStreams);

            // Android only: while the app is paused a presenter's HostStream is stopped, and it is
            // started again on resume; OwnerStream is not touched by these messages.
            if(Device.RuntimePlatform.Equals("Android"))
            {			
                MessagingCenter.Subscribe<LiveMeetingsApp>(this, Messages.AppPausing, (sender) =>
                {
                    if (ViewModel.IsPresenter)
                    {
                        this.HostStream.Stop();
                    }
                });

                MessagingCenter.Subscribe<LiveMeetingsApp>(this, Messages.AppResuming, (sender) =>
                {
                    if (ViewModel.IsPresenter)
                    {
                        this.HostStream.Start();
                    }
                });                
            }

            this.BindingContext = ViewModel;

            setupToolbarItems();
            setupHostStream();
            setupAttendeeEvents();

            // With the whiteboard already shown at construction, the "nothing shared" text is
            // hidden at once.
            if (ViewModel.ShowWhiteboard)
            {
                TextNoShare.Opacity = 0;
                TextNoShare.IsVisible = false;
            }

            // Only the owner loads the presentation list when the page is built.
            if (ViewModel.IsOwner) {
                ViewModel.PresentationsViewModel.RetrievePresentations();
            }
        }

        /// <summary>
        /// Runs the start sequence when the meeting has started or the user is the owner, after a
        /// one-second wait. `initialized` is checked after the wait, so if MeetingStart fired
        /// during it, nothing runs again. Unlike the MeetingStart path, this one also loads the
        /// current media and redraws the whiteboard.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if(!ViewModel.MeetingNotStarted || ViewModel.IsOwner)
            {
                await Task.Delay(1000);

                if (!initialized)
                {
                    initialized = true;                    

                    this.StartOwnerVideo();
                    this.StartPresenterVideo();

                    ViewModel.LoadCurrentMedia();
                    ViewModel.DrawCurrentWhiteboard();
                    ViewModel.CheckForAttendeeStreams();
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The owner publishes through OwnerStream and OwnerVideo is hidden; everyone else watches
        /// OwnerVideo, which is stopped before Init so a repeated call restarts it instead of
        /// stacking a second start.
        /// </summary>
        void StartOwnerVideo()
        {
            this.ViewModel.ShowOwnerOverlay = false;

            if (ViewModel.IsOwner)
            {
                OwnerStream.IsVisible = true;
                OwnerVideo.IsVisible = false;

                OwnerStream.Start();
                OwnerStream.ShowOverlay = false;
                ViewModel.SendPresenterStreamEvents();
            }
            else
            {
                OwnerVideo.Stop();
                OwnerStream.IsVisible = false;
                OwnerVideo.IsVisible = true;
                OwnerVideo.Init();
            }
        }

        /// <summary>
        /// When the owner and presenter invite hashes are equal, nothing here changes and only the
        /// owner views run. Otherwise the presenter publishes through HostStream, and everyone else
        /// has HostStream stopped and watches HostVideo.
        /// </summary>
        void StartPresenterVideo()
        {
            if (!object.Equals(ViewModel.OwnerInviteHash, ViewModel.PresenterInviteHash))
            {
                this.ViewModel.ShowPresenterOverlay = false;

                if (ViewModel.IsPresenter)
                {
                    HostVideo.Stop();
                    HostVideo.IsVisible = false;
                    HostStream.IsVisible = true;                    

                    HostStream.Start();
                    ViewModel.SendPresenterStreamEvents();
                }
                else
                {
                    HostStream.Stop();
                    HostStream.IsVisible = false;
                    HostVideo.IsVisible = true;

                    HostVideo.Init();
                }
            }
        }

        /// <summary>
        /// Called on PresenterToggled. The owner keeps OwnerStream, so only HostVideo is hidden
        /// (owner now presenting) or restarted (someone else presenting). A non-owner who becomes
        /// presenter drops their own pod and publishes through HostStream. A non-owner who is not
        /// presenter removes the presenter's attendee pod and watches HostVideo, unless the
        /// presenter is the owner.
        /// </summary>
        async void TogglePresenterVideo()
        {
            this.ViewModel.ShowPresenterOverlay = false;

            if (ViewModel.IsOwner)
            {
                //no need to stop and init the stream here if the user is the owner - because they already have a HostStream that can be started
                if (ViewModel.IsPresenter)
                {
                    HostVideo.Stop();
                    HostVideo.IsVisible = false;
                }
                else
                {
                    HostVideo.IsVisible = true;

                    HostVideo.Stop();
                    HostVideo.Init();
                }
            }
            else
            {
                if (ViewModel.IsPresenter)
                {
                    //get rid of the attendee pod if not owner
                    if (UserPod.IsVisible)
                    {
                        UserPod.Stop();
                        UserPod.IsVisible = false;
                        // Keeps the view model's camera state in line with the pod that was just
                        // removed.
                        ViewModel.Me.CameraOn = false;
                    }

                    HostVideo.Stop();
                    HostVideo.IsVisible = false;
                    HostStream.IsVisible = true;

                    HostStream.Start();
                    ViewModel.SendPresenterStreamEvents();

                    //when toggling make sure the mute buttons show unmuted
                    ViewModel.MicMuted = false;
                    ViewModel.VideoPaused = false;
                }
                else
                {
                    //get rid of the participant pod if visible
                    if (AttendeePods.ContainsKey(ViewModel.Meeting.Data.Presenter))
                    {
                        // The pod is stopped and taken off the grid on the main thread, while its
                        // dictionary entry is removed at once; the one-second wait then comes
                        // before the host views are reconfigured.
                        var attendee = AttendeePods[ViewModel.Meeting.Data.Presenter];

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            attendee.Stop();
                            this.FlexGrid.Children.Remove(attendee);
                        });

                        AttendeePods.Remove(ViewModel.Meeting.Data.Presenter);
                        await Task.Delay(1000);
                    }

                    HostStream.Stop();
                    HostStream.IsVisible = false;
                    HostVideo.IsVisible = false;

                    HostVideo.Stop();

                    // When the presenter is the owner, OwnerVideo already shows them, so HostVideo
                    // stays hidden and stopped.
                    if (!object.Equals(ViewModel.PresenterInviteHash, ViewModel.OwnerInviteHash))
                    {
                        HostVideo.IsVisible = true;
                        HostVideo.Init();
                    }
                }
            }
			
            // Runs in all four branches, after the views have been swapped.
            ViewModel.ResetCameraControls();
        }

        void OnStartButtonClicked(object sender, EventArgs args)
        {
            ViewModel.StartMeeting();
        }

        /// <summary>
        /// Landscape puts the presentation in column 0 across three rows, and the videos (rows 0 to
        /// 1) and button bar (row 2) in column 1 spanning two columns. Each stream view and every
        /// attendee pod then recomputes its own layout.
        /// </summary>
        public override void ConfigureForLandscape()
        {
            Grid.SetColumn(this.PresentationFrame, 0);
            Grid.SetColumn(this.VideoLayout, 1);
            Grid.SetColumn(this.ButtonBar, 1);

            Grid.SetRow(this.PresentationFrame, 0);
            Grid.SetRow(this.VideoLayout, 0);
            Grid.SetRow(this.ButtonBar, 2);

            Grid.SetColumnSpan(this.PresentationFrame, 1);
            Grid.SetColumnSpan(this.VideoLayout, 2);
            Grid.SetColumnSpan(this.ButtonBar, 2);

            Grid.SetRowSpan(this.PresentationFrame, 3);
            Grid.SetRowSpan(this.VideoLayout, 2);
            Grid.SetRowSpan(this.ButtonBar, 1);

            HostStream.OrientationChange();
            HostVideo.OrientationChange();
            UserPod.OrientationChange();

            foreach (KeyValuePair<string, Views.ParticipantView> attendee in AttendeePods)
            {
                attendee.Value.OrientationChange();
            }
        }

        /// <summary>
        /// Portrait stacks presentation, videos and buttons in rows 0, 1 and 2, each spanning three
        /// columns, then asks each stream view and attendee pod to recompute its layout.
        /// </summary>
        public override void ConfigureForPortrait()
        {
            //change the layout to horizontal
            ButtonBar.Orientation = StackOrientation.Horizontal;

            Grid.SetColumn(this.PresentationFrame, 0);
            Grid.SetColumn(this.VideoLayout, 0);
            Grid.SetColumn(this.ButtonBar, 0);

            Grid.SetRow(this.PresentationFrame, 0);
            Grid.SetRow(this.VideoLayout, 1);
            Grid.SetRow(this.ButtonBar, 2);

            Grid.SetColumnSpan(this.PresentationFrame, 3);
            Grid.SetColumnSpan(this.VideoLayout, 3);
            Grid.SetColumnSpan(this.ButtonBar, 3);

            Grid.SetRowSpan(this.PresentationFrame, 1);
            Grid.SetRowSpan(this.VideoLayout, 1);
            Grid.SetRowSpan(this.ButtonBar, 1);

            HostStream.OrientationChange();
            HostVideo.OrientationChange();
            UserPod.OrientationChange();

            foreach (KeyValuePair<string, Views.ParticipantView> attendee in AttendeePods)
            {
                attendee.Value.OrientationChange();
            }
        }

        /// <summary>
        /// Returning true stops the platform's default back navigation, so leaving goes only
        /// through ConfirmLeaveMeeting.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ConfirmLeaveMeeting();

            return true;
        }

        /// <summary>
        /// Every slide event re-arms the autoplay hint, so the first playback on the new slide can
        /// save the mute state and show the mute toast once. Start wins over End if both are set;
        /// otherwise the event is a plain slide change.
        /// </summary>
        void setupPresentationEvents()
        {
            this.ViewModel.ChangeSlide += (object sender, PresentationSlideEventArgs args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.ShowVideoSlideAutoplayHint = true;

                    if (args.Start)
                    {
                        startPresentation(args.SlideNumber);
                    }
                    else if (args.End)
                    {
                        endPresentation();
                    }
                    else
                    {
                        changeSlide(args.SlideNumber);
                    }

                });                
            };

            // Applies remote playback commands to the local player; if several flags are set, Play
            // wins over Pause, and Pause over Seek.
            this.ViewModel.ToggleVideoSlide += (object sender, TogglePresentationVideo args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (args.Play)
                    {
                        VideoSlide.Play();
                    }
                    else if (args.Pause)
                    {
                        VideoSlide.Pause();
                    }
                    else if (args.Seek)
                    {
                        VideoSlide.Seek(args.currentTime);
                    }
                });
            };

            // Local playback mutes the user's stream; only the presenter broadcasts the slide
            // number and position e, so viewers follow the presenter without sending commands
            // back.
            VideoSlide.PlaybackStarted += (object sender, double e) =>
            {
                this.handleAutoMuteLogic(true);

                if (ViewModel.IsPresenter)
                {
                    ViewModel.PlayVideoSlide(ViewModel.SlideNumber, e);
                }
            };

            VideoSlide.PlaybackPaused += (object sender, double e) =>
            {
                this.handleAutoMuteLogic(false);

                if (ViewModel.IsPresenter)
                {
                    ViewModel.PauseVideoSlide(ViewModel.SlideNumber, e);
                }
            };

            // When the video ends, the mute state saved at the first playback is restored on the
            // presenter stream or on the user's pod.
            VideoSlide.PlaybackFinished += (object sender, EventArgs args) =>
            {
                if (ViewModel.IsPresenter)
                {
                    PresenterStream.Mute = ViewModel.PreviousMuteState;
                }
                else
                {
                    UserPod.Mute = ViewModel.PreviousMuteState;
                }
            };
        }

        /// <summary>
        /// The stream a presenter publishes through, as the mic button picks it: the owner's own,
        /// or HostStream for another presenter.
        /// </summary>
        private HostView PresenterStream => ViewModel.IsOwner ? OwnerStream : HostStream;

        /// <summary>
        /// On the first call after the hint is armed, it saves the current mute state, then mutes
        /// while the video plays and restores the saved state on pause. `videoPlaying ?
        /// videoPlaying : PreviousMuteState` equals `videoPlaying || PreviousMuteState`. Example: a
        /// presenter with a live mic saves false and sees the toast; play sets Mute true, and pause
        /// sets it back to false. An attendee with the camera off saves false, sees no toast, and
        /// UserPod is left alone.
        /// </summary>
        private void handleAutoMuteLogic(bool videoPlaying)
        {
            if (ViewModel.ShowVideoSlideAutoplayHint)
            {
                ViewModel.PreviousMuteState = ViewModel.IsPresenter ? PresenterStream.Mute : (ViewModel.CameraOn && UserPod.Mute);

                // The toast appears only when the microphone was live and is about to be muted by
                // the video, so users who were already muted, or have no stream to mute, see
                // nothing.
                if (!ViewModel.PreviousMuteState && (ViewModel.IsPresenter || ViewModel.CameraOn))
                {
                    LiveMeetingsApp.ToastInfo(AppResources.MicMutedTitle, AppResources.MicMutedForVideoslide);
                }

                ViewModel.ShowVideoSlideAutoplayHint = false;
            }

            if (ViewModel.IsPresenter)
            {
                PresenterStream.Mute = videoPlaying ? videoPlaying : ViewModel.PreviousMuteState;
            }
            else
            {
                if (ViewModel.CameraOn)
                {
                    UserPod.Mute = videoPlaying ? videoPlaying : ViewModel.PreviousMuteState;
                }
            }
        }

        /// <summary>
        /// Showing the browser clears any old page and fades the view in from 0 over 500 ms; the
        /// page itself arrives later through BrowserLocation. Hiding runs only if the browser is
        /// visible: the fallback text comes back, then the view fades out, is cleared and is
        /// hidden.
        /// </summary>
        void setupBrowserEvents()
        {
            ViewModel.ToggleBrowser += (object sender, ToggleStateEventArgs args) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (args.State)
                    {
                        WebViewShare.Source = null;
                        WebViewShare.Opacity = 0;
                        WebViewShare.IsVisible = true;
                        await WebViewShare.FadeTo(1, 500);
                    }
                    else
                    {
                        if (WebViewShare.IsVisible)
                        {
                            TextNoShare.IsVisible = true;
                            await WebViewShare.FadeTo(0, 500);
                            WebViewShare.Source = null;
                            WebViewShare.IsVisible = false;
                        }
                    }
                });
            };

            ViewModel.BrowserLocation += (object sender, BrowserLocationEventArgs args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebViewShare.Source = args.Url;
                });
            };
        }

        /// <summary>
        /// The mute and pause buttons on HostStream and on UserPod both go to the same ToggleAudio
        /// and ToggleVideo calls.
        /// </summary>
        void setupHostStream()
        {
            this.HostStream.MuteAction += (bool mute) =>
            {
                this.ViewModel.ToggleAudio(mute);
            };

            this.HostStream.PauseAction += (bool pause) =>
            {
                this.ViewModel.ToggleVideo(pause);
            };

            this.UserPod.MuteAction += (bool mute) =>
            {
                this.ViewModel.ToggleAudio(mute);
            };

            this.UserPod.PauseAction += (bool pause) =>
            {
                this.ViewModel.ToggleVideo(pause);
            };
        }
    }
}
