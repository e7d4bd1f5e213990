/*
 * Code-behind handlers for the tablet meetings page. They validate and send typed questions, badge
 * the toolbar with a question count, tear down a shared presentation, and keep the whiteboard in
 * sync both ways. They also slide a side grid column open or shut, forward taps to the chat,
 * participant and question view models, and apply camera and microphone toggles to the stream that
 * matches the user's role. State is shared through ViewModel and the named stream and slide
 * controls. CleanupMeetingForExit stops the streams before it detaches the view model's handlers.
 */
using LiveMeetings.Analytics;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using System;
using System.Globalization;
using System.Linq;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Com.BribeRa.LiveMeetings.Core.Controls;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
	{
		#region question views

		private void setupQuestions ()
		{
			// The send button turns on only above 10 characters, so 10 characters leaves it off
			// and 11 turns it on. Null text shows a count of 0 and keeps it off.
			QuestionEditor.TextChanged += (object sender, TextChangedEventArgs e) => 
			{
				if (QuestionEditor.Text != null)
				{
					CharLimit.Text = String.Format (AppResources.CharacterLimitDynamic, QuestionEditor.Text.Length);
					SendQuestionButton.IsEnabled = QuestionEditor.Text.Length > 10;
				}
				else
				{
					CharLimit.Text = String.Format (AppResources.CharacterLimitDynamic, 0);
					SendQuestionButton.IsEnabled = false;
				}
			};
		}

		private async void OnSendQuestionClicked (object sender, EventArgs args)
		{
			// The button check counts whitespace, so eleven spaces enable the button but are
			// stopped here.
			if (string.IsNullOrWhiteSpace (QuestionEditor.Text))
			{
				return;
			}
			
			ViewModel.AskQuestionViewModel.SendQuestion (QuestionEditor.Text);
			// Setting "" raises TextChanged with a non-null empty text, which resets the counter
			// to 0 and disables the button again.
			QuestionEditor.Text = "";

			showQuestions (false);
			DependencyService.Get<IToasterService>().ShortAlert (AppResources.QuestionSent);
		}

		private void questionCount (int count)
		{
			// The badge goes on the toolbar item at zero-based position 1 on iOS and 5 on Android.
			// Other platforms get no badge.
			if (Device.RuntimePlatform.Equals ("iOS"))
			{
				DependencyService.Get<IToolbarItemBadgeService> ().SetBadge (this, ToolbarItems.ElementAt (1), count.ToString (), Color.FromHex ("#C0392B"), Color.White);
			}
			else if (Device.RuntimePlatform.Equals ("Android"))
			{
				DependencyService.Get<IToolbarItemBadgeService> ().SetBadge (this, ToolbarItems.ElementAt (5), count.ToString (), Color.FromHex ("#C0392B"), Color.White);
			}
		}

		#endregion question views

		private void endPresentation ()
		{
			// Runs on the main thread. Each fade is awaited, so the slide is hidden and the
			// presentation cleared only after the fade ends. Without the whiteboard, the no-share
			// text is shown at full opacity before the slide fades.
			Device.BeginInvokeOnMainThread (async () => 
			{
				VideoSlide.Stop ();

				if (ViewModel.ShowWhiteboard)
				{
					await ImageSlideCurrent.FadeTo (0, PresentationFadeDuration);
				}
				else
				{
					TextNoShare.IsVisible = true;
					TextNoShare.Opacity = 1;

					await ImageSlideCurrent.FadeTo (0, PresentationFadeDuration);
				}
				
				ImageSlideCurrent.IsVisible = false;
				VideoSlide.IsVisible = false;
				// The whiteboard visibility handler checks for this null when it decides whether
				// to show the no-share text.
				ViewModel.Presentation = null;

				ListSlides.ItemsSource = null;
				ListPresentations.SelectedItem = null;
			});
		}

		private void OnSlideSelected (object sender, SelectedItemChangedEventArgs args)
		{
			PresentationSlide slide = args.SelectedItem as PresentationSlide;
			// IndexOf is zero based while SlideByNumber takes a one-based number, hence the +1. A
			// cleared selection gives null and picks no slide.
			if (slide == null)
				return;
			int index = ViewModel.Presentation.Slides.IndexOf (slide);
			ViewModel.SlideByNumber (index + 1);
		}

		#region Whiteboard
		private void setupWhiteboardEvents ()
		{
			// Only IsVisible changes count. On show with no presentation, the no-share text fades
			// out and is then hidden, and only the owner or presenter may edit. On hide with no
			// presentation, the text is made visible before it fades in, since a hidden element's
			// fade would not be seen.
			Whiteboard.PropertyChanged += async (object sender, System.ComponentModel.PropertyChangedEventArgs e) => 
			{
				if (VisualElement.IsVisibleProperty.PropertyName.Equals (e.PropertyName))
				{
					if (Whiteboard.IsVisible)
					{
						if (ViewModel.Presentation == null)
						{
							await TextNoShare.FadeTo (0, PresentationFadeDuration);
							TextNoShare.IsVisible = false;
						}
						Whiteboard.AllowEdit = ViewModel.IsOwner || ViewModel.IsPresenter;
					}
					else
					{
						if (ViewModel.Presentation == null)
						{
							TextNoShare.IsVisible = true;
							await TextNoShare.FadeTo (1, PresentationFadeDuration);
						}
					}
				}
			};

			// Drawing actions received through the view model. The action string picks draw, redo,
			// undo or clear, and unknown actions are ignored.
			ViewModel.DrawOnWhiteboard += (object sender, WhiteboardDrawEventArgs args) => 
			{
				if (string.Equals (WhiteboardAction.Draw, args.Draw.Action))
				{
					Color color = Color.Black;
					try
					{
						// The colour is read as "rgba(r,g,b,a)". For example, "rgba(255,0,0,0.5)"
						// splits into four parts, and alpha becomes (int)(255 × 0.5) = 127,
						// truncated. Alpha is parsed with the invariant culture, so "0.5" reads
						// the same under any locale. If the part count is wrong, the colour stays
						// black with no report.
						string[] rgba = args.Draw.Marker.Color.Replace ("rgba(", "").Replace (")", "").Split (',');
						if (rgba.Length == 4)
						{
							color = Color.FromRgba (int.Parse (rgba[0]), int.Parse (rgba[1]), int.Parse (rgba[2]), (int)(255f * float.Parse (rgba[3], CultureInfo.InvariantCulture)));
						}
					}
					catch (Exception e)
					{
						// A parse failure is reported and the stroke is still drawn in black.
						AnalyticsHelper.Report ("WhiteboardColorParseFailed", e, null);
					}

					Device.BeginInvokeOnMainThread (() => {
						Whiteboard.DrawLine (color, args.Draw);
					});
				}
				else if (string.Equals (WhiteboardAction.Redo, args.Draw.Action))
				{
					Device.BeginInvokeOnMainThread (() => {
						Whiteboard.Redo ();
					});
				}
				else if (string.Equals (WhiteboardAction.Undo, args.Draw.Action))
				{
					Device.BeginInvokeOnMainThread (() => {
						Whiteboard.Undo ();
					});
				}
				else if (string.Equals (WhiteboardAction.Clear, args.Draw.Action))
				{
					Device.BeginInvokeOnMainThread (() => {
						Whiteboard.Clear ();
					});
				}
			};

			// Strokes drawn locally go back out through the view model, the reverse of the
			// DrawOnWhiteboard path.
			Whiteboard.DrawEvent += delegate (object sender, WhiteboardEventArgs args) 
			{
				ViewModel.DrawWhiteboard (args.WhiteboardEvent);
			};
		}
		#endregion Whiteboard

		private void AnimateColumn(ColumnDefinition column)
		{
			if (column != null)
			{
				Animation animation;

				// A width of 0 means closed, so the column animates from 0 to the open width,
				// starting slowly. Otherwise it animates from the open width back to 0. The
				// spacing changes at once and is not animated. Negative eased values are skipped.
				if (column.Width.Value == 0)
				{
					animation = new Animation (
						width =>
						{
							if (width >= 0)
							{
								column.Width = new GridLength (width, GridUnitType.Star);
							}
						}, 0, getAnimationWidth(), Easing.SinIn);

					ContentGrid.ColumnSpacing = 7;
				}
				else
				{
					animation = new Animation (
						width =>
						{
							if (width >= 0)
							{
								column.Width = new GridLength (width, GridUnitType.Star);
							}
						}, getAnimationWidth(), 0, Easing.SinOut);

					ContentGrid.ColumnSpacing = 0;
				}

				// A fixed name means a new toggle replaces a running one instead of stacking with
				// it. The frame time is 16 ms and the run lasts SideColumnAnimationDuration.
				animation.Commit (this, "the animation", 16, SideColumnAnimationDuration, null,
					(d, b) => { });
			}
		}

		private double getAnimationWidth()
		{
			// In portrait the column opens to PortraitAnimationGridLength.
			return IsLandscape ? LandscapeAnimationGridLength : PortraitAnimationGridLength;
		}

		#region tap event handlers
		/// <summary>
		/// The clear event is sent only if the user confirms.
		/// </summary>
		private async void OnClearChatHistoryTapped (object sender, EventArgs args)
		{
			if (await DisplayAlert(AppResources.ConfirmClearChatTitle, AppResources.ConfirmClearChatMessage, AppResources.Yes, AppResources.No))
			{
				ViewModel.ChatViewModel.SendClearEvent ();
			}
		}

		/// <summary>
		/// The tap handlers below only send events through the sub view models. Any visual change
		/// comes back from them.
		/// </summary>
		private void OnChatVisibilityTapped (object sender, EventArgs args)
		{
			ViewModel.ChatViewModel.SendVisibilityToggleEvent ();
		}

		private void OnParticipantsVisibilityTapped (object sender, EventArgs args)
		{
			ViewModel.ParticipantsViewModel.SendVisibilityToggleEvent ();
		}

		private void OnRefreshParticipantsTapped (object sender, EventArgs args)
		{
			ViewModel.ParticipantsViewModel.SendRefreshParticipantsEvent ();
		}

		private void OnWhiteboardPaletteVisibilityTapped (object sender, EventArgs args)
		{
			ViewModel.ToggleWhiteboard ();
		}

		private void OnQuestionsVisibilityTapped (object sender, EventArgs args)
		{
			ViewModel.AnswerQuestionViewModel.SendVisibilityToggleEvent ();
		}
		#endregion tap event handlers

		#region cleanup
		/// <summary>
		/// Each video control is stopped and, where it owns resources, released. The message
		/// subscriptions are then removed so a closed page gets no more question counts. The pause
		/// and resume subscriptions are removed only on Android.
		/// </summary>
		private void killStreams(object sender = null)
		{
			OwnerStream.Stop ();
			OwnerVideo.Stop ();
			OwnerVideo.Release ();

			HostVideo.Stop ();
			HostVideo.Release ();
			HostStream.Stop ();

			VideoSlide.Stop ();

			UserPod.Stop ();

			DesktopStream.Stop ();
			DesktopStream.Release ();

			// A null or empty pod dictionary is skipped.
			if (AttendeePods != null && AttendeePods.Count > 0)
			{
				foreach (var pod in AttendeePods.Values)
				{
					pod.Stop ();
					pod.Release ();
				}
			}

			MessagingCenter.Unsubscribe<MeetingsPageViewModel, int>(this, Messages.QuestionCount);
			MessagingCenter.Unsubscribe<AnswerQuestionViewModel, int>(this, Messages.QuestionCount);

			if (Device.RuntimePlatform.Equals("Android"))
			{
				MessagingCenter.Unsubscribe<LiveMeetingsApp>(this, Messages.AppPausing);
				MessagingCenter.Unsubscribe<LiveMeetingsApp>(this, Messages.AppResuming);
			}

		}

		/// <summary>
		/// Streams are stopped first, and the view model's handlers are detached afterwards.
		/// </summary>
		public void CleanupMeetingForExit()
		{
			killStreams ();
			ViewModel.RemoveEventHandler ();
		}
		#endregion cleanup

		private void OnVideoTapped ()
		{
			if (ViewModel.AllowCameraControls)
			{
				// The new state is the inverse of the view model's current flag. It is applied to
				// one stream, checking the owner first, so an owner who is also presenter uses
				// OwnerStream. The view model is then told.
				bool paused = !ViewModel.VideoPaused;

				if (ViewModel.IsOwner)
				{
					OwnerStream.Paused = paused;
				}
				else if (ViewModel.IsPresenter)
				{
					HostStream.Paused = paused;
				}
				else
				{
					UserPod.Paused = paused;
				}

				ViewModel.ToggleVideo (paused);
			}
		}

		private void OnMicTapped ()
		{
			if (ViewModel.AllowCameraControls)
			{
				bool muted = !ViewModel.MicMuted;

				if (ViewModel.IsOwner)
				{
					OwnerStream.Mute = muted;
				}
				else if (ViewModel.IsPresenter)
				{
					HostStream.Mute = muted;
				}
				else
				{
					UserPod.Mute = muted;
				}

				ViewModel.ToggleAudio (muted);

				// This reads MicMuted after ToggleAudio, so the toast matches the view model's
				// state once the toggle is done.
				if (ViewModel.MicMuted)
				{
					LiveMeetingsApp.ToastInfo (AppResources.MicMutedTitle, AppResources.MicMutedMessage);
				}
				else
				{
					LiveMeetingsApp.ToastInfo (AppResources.MicUnmutedTitle, AppResources.MicUnmutedMessage);
				}
			}
		}

		private void OnCameraSwitchTapped ()
		{
			if (ViewModel.AllowCameraControls)
			{
				// The direction that the stream returns is stored in the view model, using the
				// same owner, presenter, attendee order as the other controls.
				if (ViewModel.IsOwner)
				{
					ViewModel.CameraDirection = OwnerStream.SwitchCameraDirection ();
				}
				else if (ViewModel.IsPresenter)
				{
					ViewModel.CameraDirection = HostStream.SwitchCameraDirection ();
				}
				else
				{
					ViewModel.CameraDirection = UserPod.SwitchCameraDirection ();
				}
			}
		}
	}
}
