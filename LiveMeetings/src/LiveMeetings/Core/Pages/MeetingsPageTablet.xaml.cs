/*
 * A tablet meeting page that builds a MeetingsPageViewModel from the given meeting and wires its
 * events, MessagingCenter messages and the stream and video controls to the on-screen views. The
 * constructor does all wiring first, then sets the binding context and loads the meeting.
 * OnAppearing adds panel-toggle subscriptions that OnDisappearing removes. After a one-second
 * wait, OnAppearing starts owner and presenter video once, guarded by the initialized flag.
 * StartOwnerVideo runs OwnerStream when the current user is the owner and otherwise shows and
 * initializes OwnerVideo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Views;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using LiveMeetings.Analytics;
using Newtonsoft.Json;
using BribeRa.Mobile.ColorPicker.Control;
using BribeRa.Mobile.Controls;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
  {
    /// <summary>
    /// Created once in the constructor and also used as the BindingContext; every handler below
    /// reads its state.
    /// </summary>
    private MeetingsPageViewModel ViewModel;

    private const int SideColumnAnimationDuration = 250;
    
    private const double LandscapeAnimationGridLength = 2.5;
    
    private const double PortraitAnimationGridLength = 3;
    
    /// <summary>
    /// This is the length in milliseconds of the presentation area's fades, and the wait between
    /// stopping and restarting a video view after a background change.
    /// </summary>
    private const int PresentationFadeDuration = 500;

    /// <summary>
    /// Raised only by forwarding the view model's LeaveMeeting event.
    /// </summary>
    public event LeaveMeetingHandler LeaveMeeting;

    /// <summary>
    /// Dictionary of attendee video controls 
    /// </summary>
    private Dictionary<string, ParticipantView> AttendeePods = new Dictionary<string, ParticipantView>();

    /// <summary>
    /// Used to indicate post initialization is done 
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Initializes a new instance of the <see cref="MeetingsPageTablet"/> class.
    /// </summary>
    /// <param name="meeting">Meeting.</param>
    public MeetingsPageTablet(Meeting meeting)
    {
      // Must run first, because the named controls used below are created here; touching them
      // earlier would throw a NullReferenceException.
      InitializeComponent();
      ListMessages.ItemTemplate = new DataTemplate(CreateMessageCell);
      // Setting root to this gives each template a reference back to the page.
      ListParticipants.ItemTemplate = new DataTemplate(new AttendeeActionsTemplate { root = this }.LoadDataTemplate);
      ListPresentations.ItemTemplate = new DataTemplate(new LanguageTemplate { root = this }.LoadDataTemplate);
      ListSlides.ItemTemplate = new DataTemplate(new AttachmentTemplate { root = this }.LoadDataTemplate);

      // The view model has to exist before the event subscriptions below are made on it.
      ViewModel = new MeetingsPageViewModel(meeting);

      // The hex string is ARGB: alpha AA (170 of 255, about 67 percent opaque) over a gray.
      MuteButton.ButtonColor = Color.FromHex("#AA939393");
      VideoButton.ButtonColor = Color.FromHex("#AA939393");
      CameraSwitchButton.ButtonColor = Color.FromHex("#AA939393");
      
      // Each button command simply routes to the page's matching tap handler.
      MuteButton.Command = new Command(() => { this.OnMicTapped(); });
      VideoButton.Command = new Command(() => { this.OnVideoTapped(); });
      CameraSwitchButton.Command = new Command(() => { this.OnCameraSwitchTapped(); });
      
      // When a stream connects, its orientation is re-applied and FlexGrid is forced to lay out
      // again, because the view's content size may have changed.
      OwnerStream.StreamConnected += (sender, args) =>
      {
        OwnerStream.OrientationChange();
        FlexGrid.ForceLayout();
      };
      OwnerVideo.StreamConnected += (sender, args) =>
      {
        OwnerVideo.OrientationChange();
        FlexGrid.ForceLayout();
      };
      
      HostStream.StreamConnected += (sender, args) =>
      {
        HostStream.OrientationChange();
        FlexGrid.ForceLayout();
      };
      HostVideo.StreamConnected += (sender, args) =>
      {
        HostVideo.OrientationChange();
        FlexGrid.ForceLayout();
      };
      
      UserPod.StreamConnected += (sender, args) =>
      {
        UserPod.OrientationChange();
        FlexGrid.ForceLayout();
      };
      // If publishing fails, the user pod is stopped and hidden rather than left blank.
      UserPod.PublishFailed += (sender, args) =>
      {
        UserPod.Stop();
        UserPod.IsVisible = false;
      };

      // A false State stops and hides the user pod. A true State shows the pod, takes args.Id as
      // its InviteHash and clears the paused and muted flags before Start, so the new publish
      // begins with video and mic on. Camera controls are reset in both cases.
      ViewModel.ToggleMyCamera += async (sender, args) =>
      {
        if (!args.State)
        { 
          UserPod.Stop();
          UserPod.IsVisible = false;
        }
        else
        {
          UserPod.IsVisible = true;
          UserPod.InviteHash = args.Id;
          ViewModel.VideoPaused = false;
          ViewModel.MicMuted = false;
          UserPod.Start();
        }
        ViewModel.ResetCameraControls();
      };
      
      ViewModel.MeetingStart += () =>
      {
        // The event may arrive off the UI thread, so view work is marshalled to the main thread.
        Device.BeginInvokeOnMainThread(()=>
        {
          setupToolbarItems();
          StartOwnerVideo();
          StartPresenterVideo();
        });
      };
      
      ViewModel.PresenterToggled += (sender, e) =>
      {
        Device.BeginInvokeOnMainThread(()=>
        {
          AnalyticsHelper.JustLog("Presenter Toggled", null);
          setupToolbarItems();
          TogglePresenterVideo();
          // Whiteboard editing follows the view model's rule after a presenter change.
          Whiteboard.AllowEdit = ViewModel.AllowWhiteboard;
        });
      };

      ViewModel.BackgroundChanged += (sender, e) =>
      {
        Device.BeginInvokeOnMainThread(async () =>
        {
          // The Id is matched against the owner, then the presenter, then the attendee pods, and
          // only the first match restarts. An Id matching none does nothing. Each match stops its
          // view, waits PresentationFadeDuration (500 ms) and calls Init.
          if (Equals(e.Id, ViewModel.Meeting.Data.Owner))
          {
            Console.WriteLine("bg change for owner" + e.Id);
            OwnerVideo.Stop();
            await Task.Delay(PresentationFadeDuration);
            OwnerVideo.Init();
          }
          else if (Equals(e.Id, ViewModel.Meeting.Data.Presenter))
          {
            Console.WriteLine("bg change for presenter" + e.Id);
            HostVideo.Stop();
            await Task.Delay(PresentationFadeDuration);
            HostVideo.Init();
          }
          else if (AttendeePods.ContainsKey(e.Id))
          {
            ParticipantView attendee = AttendeePods[e.Id];
            Console.WriteLine("bg change for attendee" + e.Id);
            attendee.Stop();
            await Task.Delay(PresentationFadeDuration);
            attendee.Init();
          }
        });
      };
      
      ViewModel.LeaveMeeting += () =>
      {
        // The null check avoids a NullReferenceException when the page has no subscriber.
        if (LeaveMeeting != null)
          LeaveMeeting();
      };

      ViewModel.ParticipantsViewModel.PresenterSet += (sender, args) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          PresenterLabel.Text = args.Presenter;
          // A guest count of 3 is shown as "(3)".
          GuestLabel.Text = $"({args.GuestCount})";
          BlockPresenterImage.IsVisible = ViewModel.ParticipantsViewModel.AllowBlockPresenter;
        });
      };
      
      // These setup calls run before BindingContext is assigned.
      setupStreamEvents();
      setupBrowserEvents();
      setupDesktopStreamEvents();
      setupPresentationEvents();
      setupWhiteboardEvents();
      setupQuestions();

      BindingContext = ViewModel;

      setupToolbarItems();

      loadMeeting();
      
      setupChat();
      
      // The same message is accepted from two sender types, and both update the question count.
      MessagingCenter.Subscribe<MeetingsPageViewModel, int>(this, Messages.QuestionCount,
        (sender, count) =>
        {
          questionCount(count);
        });

      MessagingCenter.Subscribe<AnswerQuestionViewModel, int>(this, Messages.QuestionCount,
        (sender, count) =>
      {
        questionCount(count);
      });
      
      MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.KillStreams,
        killStreams);
      
      // The pause and resume hooks are subscribed only on Android. They stop and restart
      // HostStream, but only while this user is the presenter.
      if (Device.RuntimePlatform.Equals("Android"))
      {
        MessagingCenter.Subscribe<LiveMeetingsApp>(this, Messages.AppPausing,
          (sender) =>
          {
            if (ViewModel.IsPresenter)
              HostStream.Stop();
          });

        MessagingCenter.Subscribe<LiveMeetingsApp>(this, Messages.AppResuming,
          (sender) =>
          {
            if (ViewModel.IsPresenter)
              HostStream.Start();
          });
      }

      setupHostStream();
      if (ViewModel.ShowWhiteboard)
      {
        // When the whiteboard is shown, the no-share text is both faded to zero and hidden.
        TextNoShare.Opacity = 0;
        TextNoShare.IsVisible = false;
      }
      
      // Each icon shows the open or closed visibility glyph according to its flag.
      ParticipantsVisibility.Source = ViewModel.ParticipantsVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
      ChatVisibility.Source = ViewModel.ChatVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
      WhiteboardPaletteVisibility.Source = ViewModel.ShowWhiteboard ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
      QuestionsVisibility.Source = ViewModel.QuestionsVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";

      // The whiteboard palette is set up only for the owner.
      if (ViewModel.IsOwner)
      {
        ColorPreview.Color = ViewModel.WhiteboardColor;
        LineWidth.Value = ViewModel.WhiteboardPenWidth;
        ColorPicker.SelectedColor = ViewModel.WhiteboardColor;
        ColorPicker.ColorChanged += (sender, args) =>
        {
          ColorPreview.Color = args.Color;
          ViewModel.WhiteboardColor = args.Color;
        };
        
        // Only highlighter and eraser override the checkboxes; any other marker keeps the states
        // set in XAML.
        if (Com.BribeRa.LiveMeetings.Core.Models.MarkerType.Highlighter.Equals(ViewModel.WhiteboardMarker))
        {
          MarkerCheckbox.IsChecked = false;
          HighlighterCheckbox.IsChecked = true;
          EraserCheckbox.IsChecked = false;
        }
        if (Com.BribeRa.LiveMeetings.Core.Models.MarkerType.Eraser.Equals(ViewModel.WhiteboardMarker))
        {
          MarkerCheckbox.IsChecked = false;
          HighlighterCheckbox.IsChecked = false;
          EraserCheckbox.IsChecked = true;
        }

        ViewModel.PresentationsViewModel.RetrievePresentations();
      }
    }

    /// <summary>
    /// On appearing
    /// </summary>
    protected override async void OnAppearing()
    {
      base.OnAppearing();
      
      // These subscriptions are made on every appearance and removed in OnDisappearing, so a page
      // that reappears does not receive each message twice.
      MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.ParticipantsToggled,
        sender =>
        {
          Device.BeginInvokeOnMainThread(()=>
          {
            ParticipantsVisibility.Source = ViewModel.ParticipantsVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
          });
          // A non-owner whose participants panel is marked as showing but is locally hidden gets
          // it opened automatically.
          if (ViewModel.ParticipantsViewModel.ParticipantsShowing && !ViewModel.ParticipantsVisible && !ViewModel.IsOwner)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              showParticipants(true);
            });
          }
        });

      MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.ChatToggled,
        sender =>
        {
          Device.BeginInvokeOnMainThread(()=>
          {
            ChatVisibility.Source = ViewModel.ChatVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
          });
          if (ViewModel.ChatViewModel.ChatShowing && !ViewModel.ChatVisible && !ViewModel.IsOwner)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              showChat(true);
            });
          }
        });
      
      MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.WhiteboardPaletteToggled,
        sender =>
        {
          Device.BeginInvokeOnMainThread(()=>
          {
            WhiteboardPaletteVisibility.Source = ViewModel.ShowWhiteboard ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
          });
        });
      MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.QuestionsToggled,
        sender =>
        {
          Device.BeginInvokeOnMainThread(()=>
          {
            QuestionsVisibility.Source = ViewModel.QuestionsVisible ? "ic_visibility_white_24dp" : "ic_visibility_off_white_24dp";
          });

          // Unlike participants and chat, questions open automatically without any owner check.
          if (ViewModel.AskQuestionViewModel.QuestionsShowing && !ViewModel.QuestionsVisible)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              showQuestions(true);
            });
          }
        });
      
      // Video starts only once the meeting has begun, or at once for the owner.
      if (!ViewModel.MeetingNotStarted || ViewModel.IsOwner)
      {
        await Task.Delay(1000);

        // The flag makes later appearances skip restarting video, media, the whiteboard and
        // attendee streams.
        if (!initialized)
        {
          initialized = true;
          StartOwnerVideo();
          StartPresenterVideo();
          ViewModel.LoadCurrentMedia();
          ViewModel.DrawCurrentWhiteboard();
          ViewModel.CheckForAttendeeStreams();
        }
      }
    }
    protected override void OnDisappearing()
    {
      // Only the four toggle subscriptions from OnAppearing are removed; the constructor's
      // subscriptions remain.
      base.OnDisappearing();
      MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.ParticipantsToggled);
      MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.ChatToggled);
      MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.WhiteboardPaletteToggled);
      MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.QuestionsToggled);
    }
    protected override bool OnBackButtonPressed()
    {
      // Returning true cancels the default back navigation, so leaving always goes through
      // ConfirmLeaveMeeting.
      ConfirmLeaveMeeting();
      return true;
    }

    private void StartOwnerVideo()
    {
      // The owner overlay is cleared in both branches.
      ViewModel.ShowOwnerOverlay = false;
      if (ViewModel.IsOwner)
      {
        OwnerStream.IsVisible = true;
        OwnerVideo.IsVisible = false;
        // The owner runs the OwnerStream control and hides OwnerVideo. Stream events are sent only
        // after Start is called.
        OwnerStream.Start();
        OwnerStream.ShowOverlay = false;
        ViewModel.SendPresenterStreamEvents();
      }
      else
      {
        // Other users get the reverse: OwnerStream is hidden and OwnerVideo is shown and
        // initialized.
        OwnerStream.IsVisible = false;
        OwnerVideo.IsVisible = true;
        OwnerVideo.Init();
      }
    }
  }
}
