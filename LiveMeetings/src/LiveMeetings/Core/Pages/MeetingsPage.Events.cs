/*
 * Connects the meeting page's controls to view-model events and handles its toolbar and button
 * taps. The setup methods attach handlers to ViewModel events for cameras, mute and pause, desktop
 * sharing and the whiteboard, and queue their UI changes with Device.BeginInvokeOnMainThread.
 * AttendeePods maps each attendee id to the ParticipantView shown for it in FlexGrid. The
 * presentation methods switch between image and video slides and the "no share" placeholder.
 * killStreams stops and releases every stream and pod and drops the page's MessagingCenter
 * subscriptions, and CleanupMeetingForExit runs it before removing the view model's handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
   public partial class MeetingsPage : OrientationAwarePage, IMeetingsPage {

      /// <summary>
      /// Keeps the user's own pod and the per-attendee pods in step with the view model's camera,
      /// mute and pause events.
      /// </summary>
      private void setupAttendeeEvents() {
         // Turning the camera off stops the pod before hiding it. Turning it on sets InviteHash
         // before Start and clears the paused and muted flags to match a new stream.
         // ResetCameraControls runs outside the queued block, so it may run before the pod
         // changes.
         ViewModel.ToggleMyCamera += async (sender, args) => {
            Device.BeginInvokeOnMainThread(() => {
               if (!args.State) {
                  UserPod.Stop();
                  UserPod.IsVisible = false;
               } else {
                  UserPod.IsVisible = true;
                  UserPod.InviteHash = args.Id;
                  ViewModel.VideoPaused = false;
                  ViewModel.MicMuted = false;
                  UserPod.Start();
               }
            });
            ViewModel.ResetCameraControls();
         };
         ViewModel.ToggleAttendeeCamera += (sender, args) => {
            Device.BeginInvokeOnMainThread(() => {
               if (args.State) {
                  // Each new pod carries the attendee id as both ClassId and InviteHash and gets a
                  // fixed height of 75.
                  var attendee = new ParticipantView() { ClassId = args.Id, HeightRequest = 75 };
                  // When the stream connects, the pod updates for orientation and the grid is laid
                  // out again so the video gets its size.
                  attendee.StreamConnected += (object sender2, EventArgs args2) => {
                     attendee.OrientationChange();
                     FlexGrid.ForceLayout();
                  };
                  attendee.InviteHash = args.Id;
                  attendee.ParticipantName = args.Name;
                  // Only the owner gets pod controls. The mute and pause actions capture this
                  // attendee's id from args and pass it to the view model.
                  attendee.AllowControls = ViewModel.IsOwner;
                  attendee.MuteAction += (mute) => {
                     ViewModel.ToggleAudio(mute, args.Id);
                  };
                  attendee.PauseAction += (pause) => {
                     ViewModel.ToggleVideo(pause, args.Id);
                  };

                  // A pod already shown for this id is stopped and taken out of the grid before
                  // the new one replaces it.
                  if (AttendeePods.ContainsKey(args.Id)) {
                     AttendeePods[args.Id].Stop();
                     FlexGrid.Children.Remove(AttendeePods[args.Id]);
                  }
                  AttendeePods[args.Id] = attendee;
                  // A relative basis of 0.25 gives each pod a quarter of FlexGrid's main-axis
                  // size.
                  FlexLayout.SetBasis(attendee, new FlexBasis(0.25f, true));
                  FlexGrid.Children.Add(attendee);
                  // Init runs only after the pod is in the grid and in the dictionary.
                  attendee.Init();
               } else {
                  // An off event for an id with no pod does nothing.
                  if (AttendeePods.ContainsKey(args.Id)) {
                     var attendee = AttendeePods[args.Id];
                     attendee.Stop();
                     FlexGrid.Children.Remove(attendee);
                     AttendeePods.Remove(args.Id);
                  }
               }
            });
         };
         ViewModel.ToggleAttendeeMute += (object sender, ToggleAttendeeStateEventArgs args) => {
            Device.BeginInvokeOnMainThread(() => {
               // An event for the user's own id changes UserPod and also updates MicMuted, so the
               // mic state follows remote changes. Other ids change their pod if one exists and
               // are ignored otherwise. The inner BeginInvokeOnMainThread adds a second queued
               // step.
               if (ViewModel.Me.Id.Equals(args.Id)) {
                  UserPod.Mute = args.State;
                  ViewModel.MicMuted = args.State;
               } else if (AttendeePods.ContainsKey(args.Id)) {
                  var attendee = AttendeePods[args.Id];
                  Device.BeginInvokeOnMainThread(() => {
                     attendee.Mute = args.State;
                  });
               }
            });
         };
         // Same routing as mute: the user's own id updates UserPod and VideoPaused, and any other
         // known id updates its pod.
         ViewModel.ToggleAttendeePause += (object sender, ToggleAttendeeStateEventArgs args) => {
            Device.BeginInvokeOnMainThread(() => {
               if (ViewModel.Me.Id.Equals(args.Id)) {
                  UserPod.Paused = args.State;
                  ViewModel.VideoPaused = args.State;
               } else if (AttendeePods.ContainsKey(args.Id)) {
                  var attendee = AttendeePods[args.Id];
                  Device.BeginInvokeOnMainThread(() => {
                     attendee.Paused = args.State;
                  });
               }
            });
         };
      }

      private void setupDesktopStreamEvents() {
         // An on event makes the stream visible, then stops it and calls Init, so a repeated on
         // event restarts it. An off event acts only if the stream is visible, and that check runs
         // on the event's thread.
         ViewModel.ToggleDesktopStream += (object sender, ToggleStateEventArgs args) => {
            if (args.State) {
               Device.BeginInvokeOnMainThread(() => {
                  DesktopStream.IsVisible = true;
                  DesktopStream.Stop();
                  DesktopStream.Init();
               });
            } else if (DesktopStream.IsVisible) {
               Device.BeginInvokeOnMainThread(() => {
                  DesktopStream.Stop();
                  DesktopStream.IsVisible = false;
               });
            }
         };
      }

      private void setupWhiteboardEvents() {
         // Reacts only to changes of the whiteboard's IsVisible. If no presentation is active, the
         // placeholder fades out over 500 ms before it is hidden, or is shown before it fades in.
         // Editing is allowed only for the owner or the presenter.
         Whiteboard.PropertyChanged += async (sender, e) => {
				if (VisualElement.IsVisibleProperty.PropertyName.Equals(e.PropertyName)) {
               if (Whiteboard.IsVisible) {
                  if (ViewModel.Presentation == null) {
						   await TextNoShare.FadeTo(0, 500);
					      TextNoShare.IsVisible = false;
                  }

                  Whiteboard.AllowEdit = ViewModel.IsOwner || ViewModel.IsPresenter;
               } else if (ViewModel.Presentation == null) {
                  TextNoShare.IsVisible = true; 
                  await TextNoShare.FadeTo(1, 500);
               }
            }
         };
         ViewModel.DrawOnWhiteboard += (object sender, WhiteboardDrawEventArgs args) => {
            // The marker color is read as "rgba(r,g,b,a)". For example, "rgba(255,0,0,0.5)" is
            // stripped to "255,0,0,0.5" and split into four parts, which gives red with alpha
            // (int)(255*0.5) = 127. The alpha is parsed with the invariant culture, so "0.5"
            // parses the same under any device locale. A value without four parts keeps black.
            if (string.Equals(WhiteboardAction.Draw, args.Draw.Action)) {
               var color = Color.Black;
               try {
                  var colors = args.Draw.Marker.Color.Replace("rgba(", "").Replace(")", "").Split(',');
                  if (colors.Length == 4) {
                     color = Color.FromRgba(
                        int.Parse(colors[0]),
                        int.Parse(colors[1]),
                        int.Parse(colors[2]),
                        (int)(255 * float.Parse(colors[3], CultureInfo.InvariantCulture))
                     );
                  }
               } catch (Exception e) {
                  // On a parse failure, the raw color string goes to analytics and the line is
                  // still drawn in black.
                  global::LiveMeetings.Analytics.AnalyticsHelper.Report("WhiteboardColorParseFailed", e, new Dictionary<string, string>() { { "Color", args.Draw.Marker.Color } });
               }
               Device.BeginInvokeOnMainThread(() => {
                  Whiteboard.DrawLine(color, args.Draw);
               });
            } else if (string.Equals(WhiteboardAction.Redo, args.Draw.Action)) {
               Device.BeginInvokeOnMainThread(() => {
                  Whiteboard.Redo();
               });
            } else if (string.Equals(WhiteboardAction.Undo, args.Draw.Action)) {
               Device.BeginInvokeOnMainThread(() => {
                  Whiteboard.Undo();
               });
            } else if (string.Equals(WhiteboardAction.Clear, args.Draw.Action)) {
               Device.BeginInvokeOnMainThread(() => {
                  Whiteboard.Clear();
               });
            }
         };
         // Strokes drawn on this device are passed to ViewModel.DrawWhiteboard. Incoming strokes
         // arrive through DrawOnWhiteboard above.
         Whiteboard.DrawEvent += (object sender, WhiteboardEventArgs args) => {
            ViewModel.DrawWhiteboard(args.WhiteboardEvent);
         };
      }

      /// <summary>
      /// As in changeSlide, a slide number without a slide shows nothing.
      /// </summary>
      private void startPresentation(int slideNumber) {
         // The slide is looked up on the caller's thread and only the UI work is queued. A slide
         // that is neither image nor video changes nothing.
         var slide = ViewModel.GetSlide(slideNumber);
         Device.BeginInvokeOnMainThread(async () => {
            if (slide == null) {
               return;
            }
            if (slide.IsImage) {
               // Opacity is set to 0 before the grid becomes visible, so the image fades from 0 to
               // 1 over 500 ms instead of flashing in. The placeholder is hidden only after the
               // fade ends.
               ImageSlideCurrent.Opacity = 0;
               PresentationGrid.IsVisible = true;
               ImageSlideCurrent.Source = new UriImageSource {
                  Uri = new Uri(slide.Url)
               };
               ImageSlideCurrent.IsVisible = true;
               VideoSlide.IsVisible = false;
               await ImageSlideCurrent.FadeTo(1, 500);
               TextNoShare.IsVisible = false;
            } else if (slide.IsVideo) {
               ImageSlideCurrent.IsVisible = false;
               VideoSlide.IsVisible = true;
               VideoSlide.UrlSource = slide.Url;
               // UrlSource must be set before Init, which starts from the slide's CurrentTime.
               // Only the owner sees the video controls.
               VideoSlide.Init(slide.CurrentTime);
               VideoSlide.ShowControls(ViewModel.IsOwner);
            }
         });
      }

      /// <summary>
      /// Unlike startPresentation, this runs directly on the caller's thread and hides the
      /// placeholder even when the slide is null.
      /// </summary>
      private void changeSlide(int slideNumber) {
         TextNoShare.IsVisible = false;
         var slide = ViewModel.GetSlide(slideNumber);

         if (slide != null) {
            // Stopping the video first keeps a previous video slide from playing behind the new
            // one.
            VideoSlide.Stop();

            if (slide.IsImage) {
               // Image slides here are cached for 30 minutes: TimeSpan(0, 30, 0) is 0 hours, 30
               // minutes, 0 seconds.
               ImageSlideCurrent.Source = new UriImageSource {
                  Uri = new Uri(slide.Url),
                  CacheValidity = new TimeSpan(0, 30, 0)
               };
               ImageSlideCurrent.IsVisible = true;
               VideoSlide.IsVisible = false;
            } else if (slide.IsVideo) {
               ImageSlideCurrent.IsVisible = false;
               VideoSlide.IsVisible = true;
               VideoSlide.UrlSource = slide.Url;
               VideoSlide.Init(slide.CurrentTime);
               VideoSlide.ShowControls(ViewModel.IsOwner);
            }
         }
      }

      private void endPresentation() {
         Device.BeginInvokeOnMainThread(async () => {
            VideoSlide.Stop();

            // The placeholder is shown before the fade only when the whiteboard is not showing, so
            // it appears under the fading image.
            if (ViewModel.ShowWhiteboard) {
               await ImageSlideCurrent.FadeTo(0, 500);
            } else {
               TextNoShare.IsVisible = true;
               await ImageSlideCurrent.FadeTo(0, 500);
            }
            ImageSlideCurrent.IsVisible = false;
            VideoSlide.IsVisible = false;
            // Presentation is cleared only after the fade. The whiteboard's visibility handler
            // checks this value to decide whether to touch the placeholder.
            ViewModel.Presentation = null;
         });
      }

      /// <summary>
      /// The owner gets Questions and Exit, and everyone else gets only Exit. questionCount badges
      /// the first or last item depending on the platform, so the order of these additions decides
      /// which item gets the badge.
      /// </summary>
      private void setupToolbarItems() {
         if (ViewModel.IsOwner) {
            ToolbarItems.Add(new ToolbarItem("Questions", "ic_question_white_24dp", () => {
               OnShowQuestionsTapped(null, null);
            }, ToolbarItemOrder.Primary));
            ToolbarItems.Add(new ToolbarItem(AppResources.Exit, "ic_exit_to_app_white_24dp", () => {
               ConfirmEndMeeting();
            }, ToolbarItemOrder.Primary));
         } else {
            ToolbarItems.Add(new ToolbarItem(AppResources.Exit, "ic_exit_to_app_white_24dp", () => {
               ConfirmLeaveMeeting();
            }, ToolbarItemOrder.Primary));
         }
      }

      /// <summary>
      /// The owner always opens the answer page. Other users open the ask page only while questions
      /// are visible; otherwise they get a warning toast.
      /// </summary>
      private void OnShowQuestionsTapped(object sender, EventArgs args) {
         if (ViewModel.IsOwner) {
            Navigation.PushAsync(new AnswerQuestionsPage(ViewModel.AnswerQuestionViewModel));
         } else if (ViewModel.QuestionsVisible) {
            Navigation.PushAsync(new AskQuestionsPage(ViewModel.AskQuestionViewModel));
         } else {
            LiveMeetingsApp.ToastWarning(AppResources.QuestionToastTitle, AppResources.QuestionDisabledMessage);
         }
      }

      /// <summary>
      /// state is the new paused value, the inverse of VideoPaused. It goes to the stream for the
      /// user's role, checked as owner, then presenter, then the user's own pod, and then to the
      /// view model. For example, VideoPaused false gives state true and the stream pauses.
      /// </summary>
      private void OnVideoTapped(object sender, EventArgs args) {
         if (ViewModel.AllowCameraControls) {
            var state = !ViewModel.VideoPaused;
            if (ViewModel.IsOwner) {
               OwnerStream.Paused = state;
            } else if (ViewModel.IsPresenter) {
               HostStream.Paused = state;
            } else {
               UserPod.Paused = state;
            }
            ViewModel.ToggleVideo(state);
         }
      }

      private void OnMicTapped(object sender, EventArgs args) {
         if (ViewModel.AllowCameraControls) {
            var state = !ViewModel.MicMuted;
            if (ViewModel.IsOwner) {
               OwnerStream.Mute = state;
            } else if (ViewModel.IsPresenter) {
               HostStream.Mute = state;
            } else {
               UserPod.Mute = state;
            }
            
            // The toast reads MicMuted after ToggleAudio, so it shows whatever state the view
            // model ended with.
            ViewModel.ToggleAudio(state);
            if (ViewModel.MicMuted) {
               LiveMeetingsApp.ToastInfo(AppResources.MicMutedTitle, AppResources.MicMutedMessage);
            } else {
               LiveMeetingsApp.ToastInfo(AppResources.MicUnmutedTitle, AppResources.MicUnmutedMessage);
            }
         }
      }

      /// <summary>
      /// The new direction is the value returned by the stream for the user's role, checked in the
      /// same order as the video and mic taps.
      /// </summary>
      private void OnCameraSwitchTapped(object sender, EventArgs args) {
         if (ViewModel.AllowCameraControls) {
            if (ViewModel.IsOwner) {
               ViewModel.CameraDirection = OwnerStream.SwitchCameraDirection();
            } else if (ViewModel.IsPresenter) {
               ViewModel.CameraDirection = HostStream.SwitchCameraDirection();
            } else {
               ViewModel.CameraDirection = UserPod.SwitchCameraDirection();
            }
         }
      }

      /// <summary>
      /// Chat opens only when the view model allows it; otherwise a warning toast is shown.
      /// </summary>
      private void OnChatTapped(object sender, EventArgs args) {
         if (ViewModel.AllowChat) {
            Navigation.PushAsync(new ChatPage(ViewModel.ChatViewModel));
         } else {
            LiveMeetingsApp.ToastWarning(AppResources.ChatToastTitle, AppResources.ChatDisabledMessage);
         }
      }

      /// <summary>
      /// The participants list follows the same rule: it opens only when AllowParticipants is true,
      /// otherwise a warning toast is shown.
      /// </summary>
      private void OnParticipantsTapped(object sender, EventArgs args) {
         if (ViewModel.AllowParticipants) {
            Navigation.PushAsync(new ParticipantsPage(ViewModel.ParticipantsViewModel));
         } else {
            LiveMeetingsApp.ToastWarning(AppResources.ParticipantsToastTitle, AppResources.ParticipantsViewDisabledMessage);
         }
      }

      private void OnPresentationsTapped(object sender, EventArgs args) {
         Navigation.PushAsync(new PresentationsPage(ViewModel.PresentationsViewModel));
      }

      private void OnWhiteboardTapped(object sender, EventArgs args) {
         ViewModel.ToggleWhiteboard();
      }

      private async void OnInviteTapped(object sender, EventArgs args) {
         var source = new List<string> { AppResources.ChangeBackground, AppResources.InvitePageTitle, AppResources.CopyMeetingLink };
         // The sheet returns the label that was picked, so it is compared against the same
         // resource strings. Cancel or dismissing the sheet matches none of them and does nothing.
         var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.SettingsTitle, AppResources.Cancel, null, source.ToArray());
         if (object.Equals(action, AppResources.ChangeBackground)) {
            // UseModalPage decides whether the background page is pushed modally or onto the
            // navigation stack.
            if (ViewModel.UseModalPage) {
               await Navigation.PushModalAsync(new BackgroundPage(ViewModel.Meeting.Data.Id, ViewModel.Me));
            } else {
               await Navigation.PushAsync(new BackgroundPage(ViewModel.Meeting.Data.Id, ViewModel.Me));
            }
         } else if (object.Equals(action, AppResources.InvitePageTitle)) {
            await Navigation.PushAsync(new InvitePage(ViewModel.InvitePeopleViewModel));
         } else if (object.Equals(action, AppResources.CopyMeetingLink)) {
            // The meeting URL is put into the formatted message and handed to the platform share
            // sheet.
            await global::Xamarin.Essentials.Share.RequestAsync(string.Format(AppResources.MessageMeetingInProgress, ViewModel.MeetingUrl));
         }
      }

      private void OnPaletteTapped(object sender, EventArgs args) {
         Navigation.PushAsync(new WhiteboardPage(ViewModel));
      }

      /// <summary>
      /// Only an OK answer sends the end-meeting event. No streams are stopped here.
      /// </summary>
      private async Task ConfirmEndMeeting() {
         var answer = await DisplayAlert(
            AppResources.EndMeetingTitle,
            AppResources.EndMeetingMessage,
            AppResources.Ok, AppResources.Cancel
         );
         if (answer) {
            ViewModel.SendEndMeetingEvent();
         }
      }

      private async Task ConfirmLeaveMeeting() {
         var answer = await DisplayAlert(
            AppResources.LeaveMeetingTitle,
            AppResources.LeaveMeetingMessage,
            AppResources.Ok, AppResources.Cancel
         );
         // On OK, streams are stopped first. LeaveThisMeeting is called only when LeaveMeeting is
         // not null.
         if (answer) {
            killStreams();
            if (LeaveMeeting != null) {
               ViewModel.LeaveThisMeeting();
            }
         }
      }

      /// <summary>
      /// Every stream is stopped, and those with Release are also released. Attendee pods are
      /// stopped and released but stay in AttendeePods.
      /// </summary>
      void killStreams(object sender = null) {
         OwnerStream.Stop();
         OwnerVideo.Stop();
         OwnerVideo.Release();
         HostVideo.Stop();
         HostVideo.Release();
         HostStream.Stop();
         VideoSlide.Stop();
         UserPod.Stop();
         if(AttendeePods != null && AttendeePods.Count > 0) {
            foreach (var pod in AttendeePods.Values) {
               pod.Stop();
               pod.Release();
            }
         }
         DesktopStream.Stop();
         DesktopStream.Release();

         // Both question-count subscriptions are dropped so no more badge updates reach this page.
         MessagingCenter.Unsubscribe<MeetingsPageViewModel, int>(this, Messages.QuestionCount);
         MessagingCenter.Unsubscribe<AnswerQuestionViewModel, int>(this, Messages.QuestionCount);

         // App pause and resume messages are unsubscribed only on Android.
         if (Device.RuntimePlatform.Equals("Android")) {
            MessagingCenter.Unsubscribe<LiveMeetingsApp>(this, Messages.AppPausing);
            MessagingCenter.Unsubscribe<LiveMeetingsApp>(this, Messages.AppResuming);
         }
      }

      /// <summary>
      /// Streams are stopped before the view model's handlers are removed.
      /// </summary>
      public void CleanupMeetingForExit() {
         killStreams();
         ViewModel.RemoveEventHandler();
      }

      /// <summary>
      /// The slide navigation taps only call the view model and change nothing on the page
      /// directly.
      /// </summary>
      void OnPreviousSlideTapped(object sender, EventArgs args) {
         ViewModel.PreviousSlide();
      }

      void OnNextSlideTapped(object sender, EventArgs args) {
         ViewModel.NextSlide();
      }

      void OnEndPresentationTapped(object sender, EventArgs args) {
         ViewModel.EndPresentation();
      }

      /// <summary>
      /// The count is shown as text on a badge with a fixed background color and white text. iOS
      /// badges the last toolbar item and Android the first, so an owner on Android gets the badge
      /// on Questions. Other platforms show no badge.
      /// </summary>
      private void questionCount(int count) {
         if (Device.RuntimePlatform.Equals("iOS")) {
            DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.Last(), "" + count, Color.FromHex("#C0392B"), Color.White);
         } else if (Device.RuntimePlatform.Equals("Android")) {
            DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), "" + count, Color.FromHex("#C0392B"), Color.White);
         }
      }
   }
}
