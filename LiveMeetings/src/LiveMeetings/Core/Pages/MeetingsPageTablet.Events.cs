/*
 * Connects the tablet meeting page's controls and view-model events to its views: the chat entry
 * and list, the whiteboard tools, the side panels, attendee video pods, the shared browser, the
 * desktop stream and the presentation slides. The whiteboard palette, chat, participants,
 * presentations, invite and questions panels share one side column. Opening one closes the first
 * other panel found showing, or, if none is showing, animates the column open and waits
 * SideColumnAnimationDuration. View-model handlers pass view changes through
 * Device.BeginInvokeOnMainThread, and attendee pods are tracked in AttendeePods by attendee id.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading;
using Xamarin.Forms;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Views;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using BribeRa.Mobile.Helpers.Pages;
using Com.BribeRa.LiveMeetings.Core.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
	{
		/// <summary>
		/// Each call adds another set of handlers, because subscriptions are made with +=.
		/// </summary>
		void setupChat()
		{
			// Pressing return in the entry sends the same way as tapping the send image.
			EntryMessage.Completed += (sender, e) =>
			{
				OnSendTapped(ImageSend, new System.EventArgs());
			};
			EntryMessage.TextChanged += (sender, e) =>
			{
				// e.NewTextValue is the text that the entry will contain if this handler allows the change.
				// e.OldTextValue is the text that the entry previously contained.
				bool hasText = e.NewTextValue.Length > 0;

				// Opacity changes only when the entry moves between empty and non-empty. Typing
				// "a" into an empty entry sets it to 1, and deleting the last character sets it to
				// 0.2. Going from "ab" to "abc" leaves it alone.
				if (string.IsNullOrEmpty(e.OldTextValue) || string.IsNullOrEmpty(e.NewTextValue))
				{
					ImageSend.Opacity = hasText ? 1 : 0.2;
				}
			};

			// On iOS only, the list scrolls to the newest message after an Add, once there is more
			// than one message.
			if (Device.iOS.Equals(Device.RuntimePlatform))
			{
				ViewModel.ChatViewModel.Messages.CollectionChanged += (sender, e) =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (ViewModel.Messages.Count > 1)
						{
							if (NotifyCollectionChangedAction.Add.Equals(e.Action))
							{
								// The scroll waits one side-column animation period, and any
								// exception from ScrollTo is discarded.
								await Task.Delay(SideColumnAnimationDuration);
								try
								{
									ListMessages.ScrollTo(
										ViewModel.ChatViewModel.GetLastMessage(), ScrollToPosition.End, false);
								}
								catch (Exception) { }

							}
						}
					});
				};
			}
		}

		/// <summary>
		/// Whitespace-only text is ignored. Otherwise the message is added, the entry is cleared
		/// and ItemsSource is assigned again. On iOS the list then waits and scrolls, animated, to
		/// the last message.
		/// </summary>
		public async void OnSendTapped(object sender, EventArgs args)
		{
			if (!string.IsNullOrWhiteSpace(EntryMessage.Text))
			{
				ViewModel.ChatViewModel.AddUserMessage(EntryMessage.Text);
				EntryMessage.Text = "";
				ListMessages.ItemsSource = ViewModel.ChatViewModel.Messages;

				if (Device.iOS.Equals(Device.RuntimePlatform))
				{
					try
					{
						await Task.Delay(SideColumnAnimationDuration);
						ListMessages.ScrollTo(
							ViewModel.ChatViewModel.GetLastMessage(), ScrollToPosition.End, true);
					}
					catch (Exception) { }
				}
			}
		}


		/// <summary>
		/// Clearing the selection right away means a tapped message stays unselected.
		/// </summary>
		public void OnChatItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			ListMessages.SelectedItem = null;
		}

		/// <summary>
		/// Toggles the whiteboard palette. When it opens and another panel holds the side column,
		/// that panel is closed and the column is not animated. AnimateColumn runs only when the
		/// column was empty, and the whiteboard is redrawn after the animation delay. On close the
		/// palette is hidden before the column animates. When ShowWhiteboard is set, the color
		/// picker is shown and redrawn after the delay.
		/// </summary>
		private async Task showWhiteboard() 
		{
			ViewModel.WhiteboardPaletteShowing = !ViewModel.WhiteboardPaletteShowing;

			if (ViewModel.WhiteboardPaletteShowing)
			{
				if (ViewModel.PresentationsViewModel.PresentationsShowing)
				{
					ViewModel.PresentationsViewModel.PresentationsShowing = PresentationListFrame.IsVisible = false;
				}
				else if (ViewModel.ChatViewModel.ChatShowing)
				{
					ViewModel.ChatViewModel.ChatShowing = ChatFrame.IsVisible = false;
				}
				else if (ViewModel.ParticipantsViewModel.ParticipantsShowing)
				{
					ViewModel.ParticipantsViewModel.ParticipantsShowing = ParticipantsFrame.IsVisible = false;
				}
				else if (ViewModel.InvitePeopleViewModel.Showing)
				{
					ViewModel.InvitePeopleViewModel.Showing = InvitePeopleFrame.IsVisible = false;
				}
				else if (ViewModel.AskQuestionViewModel.QuestionsShowing)
				{
					ViewModel.AskQuestionViewModel.QuestionsShowing = QuestionsFrame.IsVisible = false;
				}
				else
				{
					AnimateColumn(SideColumn);
					await Task.Delay(SideColumnAnimationDuration);
					if (ViewModel.ShowWhiteboard)
						Whiteboard.Redraw();
				}

				WhiteboardPaletteFrame.IsVisible = true;

				if (ViewModel.ShowWhiteboard)
				{
					ColorPicker.IsVisible = true;
					ColorPicker.Redraw();
				}
			}
			else
			{
				WhiteboardPaletteFrame.IsVisible = false;
				AnimateColumn(SideColumn);
				if (ViewModel.ShowWhiteboard)
				{
					await Task.Delay(SideColumnAnimationDuration);
					ColorPicker.IsVisible = true;
					ColorPicker.Redraw();
				}				
			}
		}



		private void OnThicknessChanged(object sender, ValueChangedEventArgs args)
		{
			// The slider's double is rounded with Math.Round's default to-even rule: 3.6 gives 4
			// and 2.5 gives 2.
			ViewModel.WhiteboardPenWidth = (int)Math.Round(args.NewValue);
		}

		/// <summary>
		/// The three tool checkboxes act as one radio group. Unchecking the active tool checks it
		/// again, so one tool stays selected.
		/// </summary>
		private void OnMarkerClicked(object sender, CheckedChangedEventArgs args)
		{
			if (MarkerCheckbox.IsChecked)
			{
				// The marker is set before the other boxes are unchecked. Their handlers then see
				// a different WhiteboardMarker and do not check themselves again.
				ViewModel.WhiteboardMarker = MarkerType.Line;
				HighlighterCheckbox.IsChecked = false;
				EraserCheckbox.IsChecked = false;
			}
			else if (ViewModel.WhiteboardMarker == MarkerType.Line)
			{
				MarkerCheckbox.IsChecked = true;
			}
		}

		private void OnHighlighterClicked(object sender, CheckedChangedEventArgs args)
		{
			if (HighlighterCheckbox.IsChecked)
			{
				ViewModel.WhiteboardMarker = MarkerType.Highlighter;
				MarkerCheckbox.IsChecked = false;
				EraserCheckbox.IsChecked = false;
			}
			else if (ViewModel.WhiteboardMarker == MarkerType.Highlighter)
			{
				HighlighterCheckbox.IsChecked = true;
			}
		}

		private void OnEraserClicked(object sender, CheckedChangedEventArgs args)
		{
			if (EraserCheckbox.IsChecked)
			{
				ViewModel.WhiteboardMarker = MarkerType.Eraser;
				MarkerCheckbox.IsChecked = false;
				HighlighterCheckbox.IsChecked = false;
			}
			else if (ViewModel.WhiteboardMarker == MarkerType.Eraser)
			{
				EraserCheckbox.IsChecked = true;
			}
		}


		/// <summary>
		/// Acts only when the marker box is not already checked. It sets the tool and checks its
		/// box while clearing the other two.
		/// </summary>
		private void OnMarkerTapped(object sender, EventArgs args)
		{
			if (!MarkerCheckbox.IsChecked)
			{
				ViewModel.WhiteboardMarker = MarkerType.Line;
				MarkerCheckbox.IsChecked = !MarkerCheckbox.IsChecked;
				HighlighterCheckbox.IsChecked = false;
				EraserCheckbox.IsChecked = false;
			}
		}

		private void OnHighlighterTapped(object sender, EventArgs args)
		{
			if (!HighlighterCheckbox.IsChecked)
			{
				ViewModel.WhiteboardMarker = MarkerType.Highlighter;
				MarkerCheckbox.IsChecked = false;
				HighlighterCheckbox.IsChecked = !HighlighterCheckbox.IsChecked;
				EraserCheckbox.IsChecked = false;
			}
		}

		private void OnEraserTapped(object sender, EventArgs args)
		{
			if (!EraserCheckbox.IsChecked)
			{
				ViewModel.WhiteboardMarker = MarkerType.Eraser;
				MarkerCheckbox.IsChecked = false;
				HighlighterCheckbox.IsChecked = false;
				EraserCheckbox.IsChecked = !EraserCheckbox.IsChecked;
			}
		}

		/// <summary>
		/// Undo, redo and clear pass straight to the view model, and the page does no whiteboard
		/// bookkeeping of its own.
		/// </summary>
		private void OnUndoClicked(object sender, EventArgs args)
		{
			ViewModel.UndoWhiteboard();
		}

		private void OnRedoClicked(object sender, EventArgs args)
		{
			ViewModel.RedoWhiteboard();
		}

		private void OnClearClicked(object sender, EventArgs args)
		{
			ViewModel.ClearWhiteboard();
		}

		/// <summary>
		/// An owner loads participants through the refresh handler, called with null sender and
		/// args. Anyone else awaits a plain participant load.
		/// </summary>
		private async Task loadMeeting() 
		{
			if (ViewModel.IsOwner)
			{
				OnRefreshParticipantsTapped(null, null);
			}
			else
			{
				await ViewModel.ParticipantsViewModel.LoadParticipants();
			}
		}

		private async Task ConfirmEndMeeting()
		{
			// DisplayAlert returns true when Ok is chosen, and only then is the end-meeting event
			// sent.
			var answer = await DisplayAlert(
				AppResources.EndMeetingTitle,
               	AppResources.EndMeetingMessage,
               	AppResources.Ok,
                AppResources.Cancel);

			if (answer)
			{
				ViewModel.SendEndMeetingEvent();
			}
		}

		private async Task ConfirmLeaveMeeting()
		{
			var answer = await DisplayAlert(
				AppResources.LeaveMeetingTitle,
               	AppResources.LeaveMeetingMessage,
               	AppResources.Ok,
                AppResources.Cancel);

			if (answer)
			{
				// Streams are stopped with killStreams before the view model leaves the meeting,
				// and LeaveMeeting is checked again after that call.
				if (LeaveMeeting != null)
				{
					killStreams(null);
					if (LeaveMeeting != null)
					{
						ViewModel.LeaveThisMeeting();
					}
				}
			}
		}

		/// <summary>
		/// hostDisabled bypasses AllowChat. When neither allows it, a warning toast is shown and
		/// nothing is toggled. Closing hides the frame before animating the column, without
		/// waiting.
		/// </summary>
		private async void showChat(bool hostDisabled = false)
		{
			if (ViewModel.AllowChat || hostDisabled)
			{
				ViewModel.ChatViewModel.ChatShowing = !ViewModel.ChatViewModel.ChatShowing;

				if (ViewModel.ChatViewModel.ChatShowing)
				{
					if (ViewModel.WhiteboardPaletteShowing)
					{
						ViewModel.WhiteboardPaletteShowing = WhiteboardPaletteFrame.IsVisible = false;
					}
					else if (ViewModel.ParticipantsViewModel.ParticipantsShowing)
					{
						ViewModel.ParticipantsViewModel.ParticipantsShowing = ParticipantsFrame.IsVisible = false;
					}
					else if (ViewModel.PresentationsViewModel.PresentationsShowing)
					{
						ViewModel.PresentationsViewModel.PresentationsShowing = PresentationListFrame.IsVisible = false;
					}
					else if (ViewModel.InvitePeopleViewModel.Showing)
					{
						ViewModel.InvitePeopleViewModel.Showing = InvitePeopleFrame.IsVisible = false;
					}
					else if (ViewModel.AskQuestionViewModel.QuestionsShowing)
					{
						ViewModel.AskQuestionViewModel.QuestionsShowing = QuestionsFrame.IsVisible = false;
					}
					else
					{
						AnimateColumn(SideColumn);
						await Task.Delay(SideColumnAnimationDuration);
					}
					ChatFrame.IsVisible = true;
				}
				else
				{
					ChatFrame.IsVisible = false;
					AnimateColumn(SideColumn);
				}
			}
			else
			{
				LiveMeetingsApp.ToastWarning(
				AppResources.ChatToastTitle,
                AppResources.ChatDisabledMessage);
			}						
		}



		/// <summary>
		/// Follows showChat, with AllowParticipants as the gate. The branch chain skips the
		/// participants panel itself.
		/// </summary>
		private async Task showParticipants(bool hostDisabled = false)
		{
			if (ViewModel.AllowParticipants || hostDisabled)
			{
				ViewModel.ParticipantsViewModel.ParticipantsShowing = !ViewModel.ParticipantsViewModel.ParticipantsShowing;

				if (ViewModel.ParticipantsViewModel.ParticipantsShowing)
				{

					if (ViewModel.WhiteboardPaletteShowing)
					{
						ViewModel.WhiteboardPaletteShowing = WhiteboardPaletteFrame.IsVisible = false;
					}
					else if (ViewModel.ChatViewModel.ChatShowing)
					{
						ChatFrame.IsVisible = ViewModel.ChatViewModel.ChatShowing = false;
					}
					else if (ViewModel.PresentationsViewModel.PresentationsShowing)
					{
						ViewModel.PresentationsViewModel.PresentationsShowing = PresentationListFrame.IsVisible = false;
					}
					else if (ViewModel.InvitePeopleViewModel.Showing)
					{
						ViewModel.InvitePeopleViewModel.Showing = InvitePeopleFrame.IsVisible = false;
					}
					else if (ViewModel.AskQuestionViewModel.QuestionsShowing)
					{
						ViewModel.AskQuestionViewModel.QuestionsShowing = QuestionsFrame.IsVisible = false;
					}
					else
					{						
						AnimateColumn(SideColumn);
						await Task.Delay(SideColumnAnimationDuration);
					}
					ParticipantsFrame.IsVisible = true;
				}
				else
				{
					ParticipantsFrame.IsVisible = false;
					AnimateColumn(SideColumn);
				}
			}
			else
			{
				LiveMeetingsApp.ToastWarning(
				AppResources.ParticipantsToastTitle,
                AppResources.ParticipantsViewDisabledMessage);
			}
		}

		/// <summary>
		/// Follows showChat, with AllowQuestions as the gate. The chain checks the other five
		/// panels in its own order.
		/// </summary>
		private async void showQuestions(bool hostDisabled = false)
		{
			if (ViewModel.AllowQuestions || hostDisabled)
			{
				ViewModel.AskQuestionViewModel.QuestionsShowing = !ViewModel.AskQuestionViewModel.QuestionsShowing;

				if (ViewModel.AskQuestionViewModel.QuestionsShowing)
				{

					if (ViewModel.WhiteboardPaletteShowing)
					{
						ViewModel.WhiteboardPaletteShowing = WhiteboardPaletteFrame.IsVisible = false;
					}
					else if (ViewModel.ChatViewModel.ChatShowing)
					{
						ChatFrame.IsVisible = ViewModel.ChatViewModel.ChatShowing = false;
					}
					else if (ViewModel.ParticipantsViewModel.ParticipantsShowing)
					{
						ViewModel.ParticipantsViewModel.ParticipantsShowing = ParticipantsFrame.IsVisible = false;
					}
					else if (ViewModel.PresentationsViewModel.PresentationsShowing)
					{
						ViewModel.PresentationsViewModel.PresentationsShowing = PresentationListFrame.IsVisible = false;
					}
					else if (ViewModel.InvitePeopleViewModel.Showing)
					{
						ViewModel.InvitePeopleViewModel.Showing = InvitePeopleFrame.IsVisible = false;
					}
					else
					{						
						AnimateColumn(SideColumn);
						await Task.Delay(SideColumnAnimationDuration);
					}
					QuestionsFrame.IsVisible = true;
				}
				else
				{
					QuestionsFrame.IsVisible = false;
					AnimateColumn(SideColumn);
				}
			}
			else
			{
				LiveMeetingsApp.ToastWarning(
				AppResources.QuestionToastTitle,
                AppResources.QuestionDisabledMessage);
			}
		}


		private void setupStreamEvents() 
		{
			// The owner video starts before the presenter video, both on the main thread.
			ViewModel.StartPresenterStream += () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					StartOwnerVideo();
					StartPresenterVideo();
				});
			};

			// A true State creates and shows a pod for the attendee, and a false State removes the
			// pod for that id if one exists.
			ViewModel.ToggleAttendeeCamera += async (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (args.State)
					{
						//Create attendees stream
						var attendee = new ParticipantView();
						// When the pod's stream connects it adjusts to orientation, and FlexGrid
						// is laid out again.
						attendee.HeightRequest = 100;
						attendee.StreamConnected += (sender2, args2) => {
							attendee.OrientationChange();
							FlexGrid.ForceLayout();
						};
						attendee.InviteHash = args.Id;
						attendee.ParticipantName = args.Name;
						// Only an owner gets mute and pause controls on attendee pods. Those
						// controls pass the attendee id to ToggleAudio and ToggleVideo.
						attendee.AllowControls = ViewModel.IsOwner;
						attendee.MuteAction += (mute) =>
						{ ViewModel.ToggleAudio(mute, args.Id); };
						attendee.PauseAction += (pause) =>
						{ ViewModel.ToggleVideo(pause, args.Id); };
						// A pod already shown for this id is stopped and taken out of the grid
						// before the new one replaces it.
						if (AttendeePods.ContainsKey(args.Id))
						{
							// A pod already shown for the same id is stopped and removed, so
							// FlexGrid holds at most one pod per id.
							AttendeePods[args.Id].Stop();
							FlexGrid.Children.Remove(AttendeePods[args.Id]);
						}
						//Add to Collection
						AttendeePods[args.Id] = attendee;
						//Add to xaml Grid
						FlexLayout.SetBasis(attendee, new FlexBasis(0.15f, true));
						// A relative basis of 0.15 gives each pod 15% of FlexGrid's main axis.
						// Init runs only after the pod is in the grid.
						FlexGrid.Children.Add(attendee);
						//Init Streams
						attendee.Init();
					}
					else //remove
					{
						if (AttendeePods.ContainsKey(args.Id))
						{
							// An unknown id is only logged, and AttendeePods is left unchanged.
							System.Console.WriteLine("Removing attendee pod for: " + args.Id);
							var pod = AttendeePods[args.Id];
							pod.Stop();
							FlexGrid.Children.Remove(pod);
							AttendeePods.Remove(args.Id);
						}
						else
						{
							System.Console.WriteLine("Attempt removal attendee pod not found for: " + args.Id);
						}
					}
				});
			};

			ViewModel.ToggleAttendeeMute += (sender, args) =>
			{
				// A mute event for the local user updates UserPod and MicMuted. An event for
				// another attendee updates that attendee's pod, and ids with no pod are ignored.
				if (ViewModel.Me.Id == args.Id)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						UserPod.Mute = args.State;
						ViewModel.MicMuted = args.State;
					});
				}
				else
				{
					//update attendees pod
					if (AttendeePods.ContainsKey(args.Id))
					{
						// The dictionary lookup runs on the raising thread, and only the Mute
						// assignment is moved to the main thread.
						var pod = AttendeePods[args.Id];
						Device.BeginInvokeOnMainThread(() =>
						{
							pod.Mute = args.State;
						});
					}
				}
			};

			ViewModel.ToggleAttendeePause += (sender, args) =>
			{
				if (ViewModel.Me.Id == args.Id)
				{
					// Follows the mute handler. The local user's update is queued from a
					// thread-pool task before reaching the main thread.
					Task.Run(() =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							UserPod.Paused = args.State;
							ViewModel.VideoPaused = args.State;
						});
					});
				}
				else
				{
					//update attendees pod
					if (AttendeePods.ContainsKey(args.Id))
					{
						var pod = AttendeePods[args.Id];
						Device.BeginInvokeOnMainThread(() =>
						{
							pod.Paused = args.State;
						});
					}
				}
			};
		}

		private void setupBrowserEvents()
		{
			// Showing clears Source and fades the view in from 0. The address arrives separately
			// through BrowserLocation. Hiding acts only if the view is visible: it shows
			// TextNoShare, fades out, then clears Source.
			ViewModel.ToggleBrowser += (object sender, ToggleStateEventArgs args) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (args.State)
					{
						WebViewShare.Source = null;
						WebViewShare.Opacity = 0;
						WebViewShare.IsVisible = true;
						await WebViewShare.FadeTo(1, PresentationFadeDuration);
					}
					else
					{
						if (WebViewShare.IsVisible)
						{
							TextNoShare.IsVisible = true;
							await WebViewShare.FadeTo(0, PresentationFadeDuration);
							WebViewShare.Source = null;
							WebViewShare.IsVisible = false;
						}
					}
				});
			};

			ViewModel.BrowserLocation += (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					WebViewShare.Source = args.Url;
				});
			};
		}

		private void setupDesktopStreamEvents()
		{
			ViewModel.ToggleDesktopStream += (sender, args) =>
			{
				// Showing calls Stop before Init, so a stream already running is restarted. Hiding
				// reads IsVisible on the raising thread and acts only if the view is shown.
				if (args.State)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						DesktopStream.IsVisible = true;
						DesktopStream.Stop();
						DesktopStream.Init();
					});
				}
				else
				{
					if (DesktopStream.IsVisible)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							DesktopStream.Stop();
							DesktopStream.IsVisible = false;
						});
					}
				}
			};
		}

		private void setupHostStream()
		{
			// Controls on HostStream and UserPod call ToggleAudio and ToggleVideo without an id,
			// unlike attendee pods, which pass one.
			HostStream.MuteAction += (mute) => { ViewModel.ToggleAudio(mute); };
			HostStream.PauseAction += (pause) => { ViewModel.ToggleVideo(pause); };

			UserPod.MuteAction += (mute) => { ViewModel.ToggleAudio(mute); };
			UserPod.PauseAction += (pause) => { ViewModel.ToggleVideo(pause); };
		}

		private void setupPresentationEvents()
		{		
			ViewModel.ChangeSlide += (sender, PresentationSlideEventArgs) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Each slide event sets the autoplay hint again. The next video playback then
					// records the mute state afresh.
					ViewModel.ShowVideoSlideAutoplayHint = true;
					// Start is checked before End, and any other event is a plain slide change.
					if (PresentationSlideEventArgs.Start)
					{
						startPresentation(PresentationSlideEventArgs.SlideNumber);
					}
					else if (PresentationSlideEventArgs.End)
					{
						endPresentation();
					}
					else
					{
						changeSlide(PresentationSlideEventArgs.SlideNumber);						
					}
				});
			};

			ViewModel.ToggleVideoSlide += (sender, TogglePresentationVideo) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Play, Pause and Seek are checked in that order, and only the first true flag
					// acts.
					if (TogglePresentationVideo.Play)
					{
						VideoSlide.Play();
					}
					else if (TogglePresentationVideo.Pause)
					{
						VideoSlide.Pause();
					}
					else if(TogglePresentationVideo.Seek)
					{
						VideoSlide.Seek(TogglePresentationVideo.currentTime);
					}

				});
			};

			VideoSlide.PlaybackStarted += (sender, e) =>
			{
				// Playback mutes the publisher's stream through handleAutoMuteLogic. A presenter
				// also reports the play to the view model with the current slide number.
				handleAutoMuteLogic(true);
				if (ViewModel.IsPresenter)
				{
					ViewModel.PlayVideoSlide(ViewModel.SlideNumber, e);
				}
			};

			VideoSlide.PlaybackPaused += (sender, e) =>
			{
				handleAutoMuteLogic(false);
				if (ViewModel.IsPresenter)
				{
					ViewModel.PauseVideoSlide(ViewModel.SlideNumber, e);
				}
			};

			VideoSlide.PlaybackFinished += (sender, args) =>
			{
				if (ViewModel.IsPresenter)
				{
					// When the video ends, a presenter's PresenterStream, or for anyone else
					// UserPod, goes back to the mute state recorded before playback.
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
		/// The first call after a slide event records the mute state and clears the hint, so later
		/// play or pause events keep that first value. Each call then sets mute to playing OR
		/// previous. For example, a presenter who was unmuted is muted on play and unmuted again on
		/// pause. A presenter who was already muted stays muted in both cases.
		/// </summary>
		private void handleAutoMuteLogic(bool videoPlaying)
		{			
			if (ViewModel.ShowVideoSlideAutoplayHint)
			{
				// The presenter's state comes from PresenterStream, and an attendee with the camera
				// on uses UserPod. Anyone else counts as unmuted.
				ViewModel.PreviousMuteState = ViewModel.IsPresenter ? PresenterStream.Mute : ViewModel.CameraOn ? UserPod.Mute : false;
				// The toast appears only for someone who publishes audio (a presenter, or an
				// attendee with the camera on) and was unmuted.
				if (!ViewModel.PreviousMuteState && (ViewModel.IsPresenter || ViewModel.CameraOn))
				{
					LiveMeetingsApp.ToastInfo(
						AppResources.MicMutedTitle,
						AppResources.MicMutedForVideoslide
					);
				}
				ViewModel.ShowVideoSlideAutoplayHint = false;
			}

			if (ViewModel.IsPresenter)
			{
				PresenterStream.Mute = videoPlaying || ViewModel.PreviousMuteState;
			}
			else if (ViewModel.CameraOn)
			{
				UserPod.Mute = videoPlaying || ViewModel.PreviousMuteState;
			}
		}

		private void startPresentation(int slideNumber)
		{ 
			// The slide is looked up before dispatching. ItemsSource is set even when the slide is
			// null, and nothing else changes in that case.
			var slide = ViewModel.GetSlide(slideNumber);

			Device.BeginInvokeOnMainThread(async () =>
			{
				ListSlides.ItemsSource = ViewModel.Presentation.Slides;
				if (slide == null)
				{
					return;
				}
				if (slide.IsImage)
				{
					// An image slide fades in from 0, and the no-share text is hidden only after
					// the fade ends.
					ImageSlideCurrent.Opacity = 0;
					PresentationGrid.IsVisible = true;					
					ImageSlideCurrent.Source = new UriImageSource()
					{
						Uri = new Uri(slide.Url)
					};
					ImageSlideCurrent.IsVisible = true;
					VideoSlide.IsVisible = false;

					await ImageSlideCurrent.FadeTo(1, PresentationFadeDuration);
					TextNoShare.IsVisible = false;
				}
				else if (slide.IsVideo)
				{
					ImageSlideCurrent.IsVisible = false;
					VideoSlide.IsVisible = true;

					VideoSlide.UrlSource = slide.Url;
					// A video slide starts at the slide's CurrentTime, and only the owner gets
					// playback controls.
					VideoSlide.Init(slide.CurrentTime);
					VideoSlide.ShowControls(ViewModel.IsOwner);					
				}			
			});
		}
	
		private void changeSlide(int slideNumber)
		{	
			// TextNoShare is hidden even when the slide number gives no slide. In that case
			// nothing else changes.
			TextNoShare.IsVisible = false;

			var slide = ViewModel.GetSlide(slideNumber);

			if (slide != null)
			{
				//scroll to Slide
				if (ViewModel.IsPresenter)
				{
					// Only the presenter's slide list scrolls to the current slide.
					ListSlides.ScrollTo(slide, ScrollToPosition.Start, true);
				}

				// Any playing video is stopped before the new slide is shown, whether it is an
				// image or a video.
				VideoSlide.Stop();

				if (slide.IsImage)
				{
					// Image slides loaded here are cached for 30 minutes.
					ImageSlideCurrent.Source = new UriImageSource()
					{
						Uri = new Uri(slide.Url),
						CacheValidity = new TimeSpan(0, 30, 00)
					};
					ImageSlideCurrent.IsVisible = true;
					VideoSlide.IsVisible = false;

				}
				else if (slide.IsVideo)					
				{
					ImageSlideCurrent.IsVisible = false;
					VideoSlide.IsVisible = true;

					VideoSlide.UrlSource = slide.Url;
					VideoSlide.Init(slide.CurrentTime);
					VideoSlide.ShowControls(ViewModel.IsOwner);
				}
			}
		}
	}
}
