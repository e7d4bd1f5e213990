/*
 * Drives meeting scenarios end to end, with the app under test on one side and a scripted Party on
 * the other, and checks traffic both ways. Taps on the app's controls are matched against socket
 * events the party receives through WaitFor and a JSON predicate. Events the party sends are
 * matched against view-model state. AsGuest and AsHost set the shared page field, which ViewModel
 * reads, so a test must call one of them, or assign page itself, before touching ViewModel. A test
 * may run several setups in a row, each replacing page; wrapping each Party in using disposes it
 * before the next setup starts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.LiveMeetings.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    /// <summary>
    /// The meeting on the phone: the app on one side, a Party on the other.
    /// </summary>
    public class MeetingTests
    {
        /// <summary>
        /// Assigned only by AsGuest, AsHost or a test that reaches MeetingsPage itself; until then
        /// ViewModel throws on the null page.
        /// </summary>
        private MeetingsPage page;

        /// <summary>
        /// Re-read on every access, so after a later setup replaces page this points at the new
        /// meeting's view model.
        /// </summary>
        private MeetingsPageViewModel ViewModel => (MeetingsPageViewModel)page.BindingContext;

        /// <summary>
        /// The app as a guest of a new meeting that the party hosts and has started.
        /// </summary>
        private Party AsGuest(bool start = true)
        {
            Device.Start();
            var hash = JoinTests.NewMeeting();
            var host = Party.Host(hash);
            // With start false the meeting is not running when the app joins, which is what puts
            // the guest in the waiting room.
            if (start)
            {
                // Sent before the app joins, so the app enters a meeting that is already started
                // rather than seeing the start live.
                host.Send(new StartMeetingEvent(hash, host.Me));
            }
            JoinTests.JoinAsGuest("https://meetings.app.example/" + hash, "App Guest");
            // The returned host is only useful once page is set, because the callers' assertions
            // go through ViewModel.
            page = Device.WaitFor<MeetingsPage>();
            return host;
        }

        /// <summary>
        /// The app as the host of a new meeting that the party joins as a guest.
        /// </summary>
        private Party AsHost(bool start = true, bool loggedIn = false)
        {
            var hash = JoinTests.NewMeeting();
            // Two launch paths: after logging in, a launch token is created from the my-meetings
            // view model; otherwise the app starts from a deep link carrying the hash and the
            // owner token.
            if (loggedIn)
            {
                Device.Start();
                var myMeetings = (MyMeetingsViewModel)Device.LogIn().BindingContext;
                // The launch call must not have failed with a faulted task; the meeting page is
                // awaited separately below.
                Assert.False(myMeetings.CreateLaunchToken(new MeetingLookup { Hash = hash, Name = "Logged in", OpenTokSession = "session-" + hash }).IsFaulted);
            }
            else
            {
                Device.Start("tflivemeetings://meetings.app.example/launch/" + hash + "/" + JoinTests.OwnerToken(hash));
            }
            page = Device.WaitFor<MeetingsPage>();
            var guest = Party.Guest(hash, "Party Guest");
            // The comparison with true treats a still-null Participants list as not yet listed
            // instead of throwing.
            Device.Until(() => ViewModel.ParticipantsViewModel.Participants?.Any(p => p.Id == guest.Me.Id) == true, "guest listed");
            if (start)
            {
                // The host starts the meeting through the real StartButton, and the wait on the
                // party's side ensures the returned guest already sees a started meeting.
                Device.Click(Device.Field<Button>(page, "StartButton"));
                guest.WaitFor("meeting:start");
            }
            return guest;
        }

        [Fact]
        public async Task GuestWaitsUntilTheHostStarts()
        {
            using (var host = AsGuest(start: false))
            {
                // A guest of an unstarted meeting starts in the participant waiting room.
                Assert.True(ViewModel.ShowParticipantWaitingRoom);
                host.Send(new StartMeetingEvent(host.Hash, host.Me));
                // Both flags must change: the waiting room closes and MeetingStarted turns true
                // once the host's start event arrives.
                Device.Until(() => !ViewModel.ShowParticipantWaitingRoom && ViewModel.MeetingStarted, "meeting started for the guest");
            }
            using (var guest = AsHost(start: false))
            {
                Assert.True(ViewModel.ShowOwnerWaitingRoom);
                // In the host's own waiting room the overlay on the OwnerStream view has to be
                // hidden so the host sees their own video.
                var overlay = Device.Field<HostView>(page, "OwnerStream").FindByName<View>("Overlay");
                Device.Until(() => !overlay.IsVisible, "host's own video not covered");
                Device.Click(Device.Field<Button>(page, "StartButton"));
                guest.WaitFor("meeting:start");
                Device.Until(() => !ViewModel.ShowOwnerWaitingRoom, "host's waiting room closed");
            }
        }

        [Fact]
        public async Task OwnMicAndTheHostsMuteOfAGuestReachTheOtherSide()
        {
            using (var host = AsGuest())
            {
                // The app's camera controls only exist after the host turns its camera on in pod
                // 1.
                host.Send(new ToggleCameraEvent(host.Hash, host.Me, ViewModel.Meeting.Me, 1, true));
                Device.Until(() => ViewModel.AllowCameraControls, "camera turned on by the host");
                // The bar's children are used by index: 0 mutes, 1 pauses and 2 switches the
                // camera, as the checks below show.
                var buttons = Device.Field<StackLayout>(page, "ButtonBar").Children;
                Device.Tap((View)buttons[0]);
                // The event must name the app's own invite hash and carry a true new state, so a
                // tap that toggles the wrong participant or sends false fails.
                host.WaitFor("participant:toggle-mute", e => (string)e["data"]["participant"]["inviteHash"] == ViewModel.Meeting.Me.Id && (bool)e["data"]["newMuteState"]);
                Device.Tap((View)buttons[1]);
                host.WaitFor("participant:toggle-pause", e => (string)e["data"]["participant"]["inviteHash"] == ViewModel.Meeting.Me.Id && (bool)e["data"]["newPauseState"]);
                Device.Tap((View)buttons[2]);
                // One tap on the third button leaves the camera direction at Rear.
                Assert.Equal(CameraDirection.Rear, ViewModel.CameraDirection);
                var off = new ToggleCameraEvent(host.Hash, host.Me, ViewModel.Meeting.Me, 1, false).ToJObject();
                // The pod number is blanked in the JSON, so the app has to turn the camera off
                // without knowing which pod it held.
                off["data"]["podNumber"] = null;
                host.Send(off);
                Device.Until(() => !ViewModel.AllowCameraControls, "camera turned off by the host without a pod number");
            }
            using (var guest = AsHost())
            {
                var me = guest.Me;
                // CameraOn is set on the party's own participant before sending so the event
                // describes a guest whose camera is on.
                me.CameraOn = true;
                guest.Send(new ToggleCameraEvent(guest.Hash, me, me, 1, true));
                var pods = Device.Field<System.Collections.Generic.Dictionary<string, ParticipantView>>(page, "AttendeePods");
                Device.Until(() => pods.ContainsKey(me.Id), "guest's pod shown");
                // With the guest in pod 1, the next free pod is 2.
                Assert.Equal(2, ViewModel.NextAvailablePod());
                var first = pods[me.Id];
                // Resending the same camera-on event replaces the pod view with a new instance;
                // the next check then requires the grid to hold exactly one view for that guest,
                // not two.
                guest.Send(new ToggleCameraEvent(guest.Hash, me, me, 1, true));
                Device.Until(() => pods[me.Id] != first, "guest's pod shown again");
                Assert.Single(Device.Field<FlexLayout>(page, "FlexGrid").Children.OfType<ParticipantView>(), pod => pod.InviteHash == me.Id);
                // Mute and pause called on the pod view reach the guest as events naming that
                // guest with a true state.
                pods[me.Id].MuteAction(true);
                guest.WaitFor("participant:toggle-mute", e => (string)e["data"]["participant"]["inviteHash"] == me.Id && (bool)e["data"]["newMuteState"]);
                pods[me.Id].PauseAction(true);
                guest.WaitFor("participant:toggle-pause", e => (string)e["data"]["participant"]["inviteHash"] == me.Id && (bool)e["data"]["newPauseState"]);
            }
        }

        [Fact]
        public async Task ChatSendsReceivesClearsAndTakesGuestsOutWhenTurnedOff()
        {
            using (var host = AsGuest())
            {
                // Tapping the chat icon pushes ChatPage on top of the meeting.
                Device.Tap(Device.Field<ThemeImage>(page, "ImageChat"));
                var chat = Device.WaitFor<ChatPage>();
                chat.FindByName<Entry>("EntryMessage").Text = "Hello host";
                Device.Tap(chat.FindByName<View>("ImageSend"));
                // The event carries the typed text under data.message.text.
                host.WaitFor("popup:chat:new-message", e => (string)e["data"]["message"]["text"] == "Hello host");

                host.Send(new ChatEvent(host.Hash, host.Me, "Hello guest"));
                Device.Until(() => ViewModel.ChatViewModel.Messages.Any(m => m.Text == "Hello guest"), "message received");
                host.Send(new ChatClearEvent(host.Hash, host.Me));
                // A clear event from the host empties the app's message list.
                Device.Until(() => ViewModel.ChatViewModel.Messages.Count == 0, "chat cleared");

                // Lines printed before this point are ignored by the Printed check below.
                var since = Device.LineCount;
                host.Send(new ChatToggleEvent(host.Hash, host.Me, false));
                // Turning chat off returns the app from the chat page to the meeting page and
                // prints the host-disabled message.
                Device.WaitFor<MeetingsPage>();
                Assert.True(Device.Printed(AppResources.ChatHostDisabledMessage, since));
                Assert.False(ViewModel.AllowChat);
            }
        }

        [Fact]
        public async Task GuestLeavesAndTheHostEndsTheMeetingForEveryone()
        {
            using (AsGuest())
            {
                // The exit confirmation is answered with true so the guest actually leaves and
                // lands on LoginPage.
                Host.AnswerAlert = alert => true;
                Device.Activate(page.ToolbarItems.Single(item => item.Text == AppResources.Exit));
                Device.WaitFor<LoginPage>();
            }
            using (var host = AsGuest())
            {
                // When the host ends the meeting the guest app also returns to LoginPage.
                host.Send(new EndMeetingEvent(host.Hash, host.Me));
                Device.WaitFor<LoginPage>();
            }
            using (var host = AsGuest())
            {
                // Stays null if no alert is ever answered, which makes the Assert.True below fail.
                bool? onMainThread = null;
                Host.AnswerAlert = alert =>
                {
                    onMainThread = Host.IsMainThread;
                    return true;
                };
                // A party for the app's own invite hash is created and disposed at once; the alert
                // that follows must be shown on the main thread, which the handler records.
                Party.Invited(host.Hash, ViewModel.Meeting.Me.Id).Dispose();
                Device.WaitFor<LoginPage>();
                Assert.True(onMainThread);
            }
            using (var guest = AsHost())
            {
                Host.AnswerAlert = alert => true;
                Device.Activate(page.ToolbarItems.Single(item => item.Text == AppResources.Exit));
                // When the app as host exits, the guest receives meeting:end, so the meeting ends
                // for everyone rather than only for the host.
                guest.WaitFor("meeting:end");
            }
        }

        [Fact]
        public async Task LeavingFromTheMenuWorksWhileAPushedPageIsOnTop()
        {
            // No party is involved; page is set directly from the meeting the logged-in user
            // launches.
            Device.Start();
            var myMeetings = Device.LogIn();
            var hash = JoinTests.NewMeeting();
            var lookup = new MeetingLookup { Hash = hash, Name = "Menu test", OpenTokSession = "session-" + hash };
            Assert.False(((MyMeetingsViewModel)myMeetings.BindingContext).CreateLaunchToken(lookup).IsFaulted);
            page = Device.WaitFor<MeetingsPage>();
            Device.Tap(Device.Field<ThemeImage>(page, "ImageChat"));
            // ChatPage is left on top so the menu has to leave the meeting from under a pushed
            // page.
            Device.WaitFor<ChatPage>();
            Host.AnswerAlert = alert => true;
            Device.Menu(0);
            Device.WaitFor<MyMeetingsPage>();
            // Leaving through the menu clears the app's current meeting id as well as navigating
            // to MyMeetingsPage.
            Assert.Null(LiveMeetingsApp.CurrentMeetingId);
        }

        /// <summary>
        /// The row a list shows for an item, as the platform would make it.
        /// </summary>
        private static View Row(ListView list, object item)
        {
            // The cell comes from the list's own template and is bound to the item, so the row has
            // the same controls and bindings the list would show, without being attached to the
            // list.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell.View;
        }

        /// <summary>
        /// Collects every ThemeImage under the element depth-first in logical-child order, so an
        /// index such as Icons(row)[1] depends on where that icon sits in the row's layout.
        /// </summary>
        private static System.Collections.Generic.List<ThemeImage> Icons(Element row)
        {
            var icons = new System.Collections.Generic.List<ThemeImage>();
            void Walk(Element e)
            {
                if (e is ThemeImage icon) icons.Add(icon);
                // LogicalChildren is reached through IElementController, which covers layouts and
                // content views alike.
                foreach (var child in ((IElementController)e).LogicalChildren) Walk(child);
            }
            Walk(row);
            return icons;
        }

        private ParticipantsPage OpenParticipants(Party guest, out View row)
        {
            Device.Tap(Device.Field<ThemeImage>(page, "ImageParticipant"));
            var participants = Device.WaitFor<ParticipantsPage>();
            var list = participants.FindByName<ListView>("ListParticipants");
            var viewModel = (ParticipantsPageViewModel)participants.BindingContext;
            MeetingParticipant listed = null;
            // The assignment inside the condition keeps the matching participant, so the row is
            // built from the same instance the page lists.
            Device.Until(() => (listed = viewModel.Participants?.FirstOrDefault(p => p.Id == guest.Me.Id)) != null, "guest listed");
            row = Row(list, listed);
            return participants;
        }

        [Fact]
        public async Task HostManagesParticipants()
        {
            using (var guest = AsHost())
            {
                var participants = OpenParticipants(guest, out var row);
                // A refresh is triggered just before the taps so the duplicate check below also
                // covers a reload racing the mute toggles.
                Device.Activate(participants.ToolbarItems.First(item => item.Text == AppResources.RefreshParticipants));
                // Highest number of times the guest appears in any Participants value published;
                // more than 1 means the list showed the guest twice.
                var listedMost = 0;
                ViewModel.ParticipantsViewModel.PropertyChanged += (sender, e) =>
                {
                    // Changes to other properties count as null and so as 0 appearances.
                    var listed = e.PropertyName == nameof(ParticipantsPageViewModel.Participants) ? ViewModel.ParticipantsViewModel.Participants : null;
                    listedMost = Math.Max(listedMost, listed?.Count(p => p.Id == guest.Me.Id) ?? 0);
                };
                // Nine quick taps on the first row icon, the mute toggle; the wait then needs at
                // least one mute event with a true state.
                foreach (var tap in Enumerable.Range(0, 9))
                {
                    Device.Tap(Icons(row)[0]);
                }
                guest.WaitFor("participant:toggle-mute", e => (bool)e["data"]["newMuteState"]);
                // Running the host for a second lets late list updates arrive before listedMost is
                // checked.
                Host.Run(TimeSpan.FromSeconds(1));
                Assert.Equal(1, listedMost);
                using var second = Party.Guest(guest.Hash, "Second Guest");
                using var third = Party.Guest(guest.Hash, "Third Guest");
                var pods = new System.Collections.Generic.List<int>();
                // Each guest's camera is turned on in turn; the first reuses the row from the
                // earlier OpenParticipants, the others open the list again to get their own row.
                foreach (var each in new[] { guest, second, third })
                {
                    if (each != guest)
                    {
                        OpenParticipants(each, out row);
                    }
                    Device.Tap(Icons(row)[1]);
                    // All three events are read from the first guest's connection, filtered by
                    // each target's invite hash, and their pod numbers are collected.
                    pods.Add((int)guest.WaitFor("participant:toggle-camera", e => (bool)e["data"]["newCameraState"] && (string)e["data"]["participant"]["inviteHash"] == each.Me.Id)["data"]["podNumber"]);
                    // After n guests have pods, the next free attendee pod is n + 1, for example 3
                    // after the second guest.
                    Device.Until(() => ViewModel.ParticipantsViewModel.NextAvailableAttendeePod == pods.Count + 1, "the app took the pod");
                    Device.WaitFor<MeetingsPage>();
                }
                // Pods are handed out in order 1, 2, 3 with none skipped or reused.
                Assert.Equal(new[] { 1, 2, 3 }, pods);
                var shown = Device.Field<System.Collections.Generic.Dictionary<string, ParticipantView>>(page, "AttendeePods");
                Device.Until(() => new[] { guest, second, third }.All(each => shown.ContainsKey(each.Me.Id)), "all three guests' pods shown");

                participants = OpenParticipants(guest, out row);
                // The last toolbar item on the participants page disables participants, which the
                // guest sees as a false enabled state.
                Device.Activate(participants.ToolbarItems.Last());
                guest.WaitFor("popup:participants:toggle-enabled", e => !(bool)e["data"]["newEnabledState"]);
                // The third row icon makes the guest presenter, confirmed by the guest's invite
                // hash in newPresenter.
                Device.Tap(Icons(row)[2]);
                guest.WaitFor("participant:presenter:change", e => (string)e["data"]["newPresenter"]["inviteHash"] == guest.Me.Id);
                Device.WaitFor<MeetingsPage>();

                Device.Tap(Device.Field<ThemeImage>(page, "ImageParticipant"));
                participants = Device.WaitFor<ParticipantsPage>();
                Device.Until(() => ((ParticipantsPageViewModel)participants.BindingContext).Presenter?.Id == guest.Me.Id, "guest presents");
                Host.AnswerAlert = alert => true;
                // Blocking the presenter, once the alert is confirmed, makes the guest leave with
                // fromBlockEvent set.
                Device.Tap(participants.FindByName<View>("BlockPresenterImage"));
                guest.WaitFor("participant:leave", e => (bool)e["data"]["fromBlockEvent"] && (string)e["user"]["inviteHash"] == guest.Me.Id);
            }
        }

        [Fact]
        public async Task GuestAsksAndTheHostSeesAnswersAndTurnsQuestionsOff()
        {
            using (var host = AsGuest())
            {
                Device.Tap(Device.Field<ThemeImage>(page, "ImageQuestion"));
                var ask = Device.WaitFor<AskQuestionsPage>();
                var editor = ask.FindByName<Editor>("QuestionEditor");
                // This short text keeps the send button disabled; the longer question below
                // enables it.
                editor.Text = "Too short";
                Assert.False(ask.FindByName<Button>("SendButton").IsEnabled);
                editor.Text = "What is the plan for next year?";
                Device.Click(ask.FindByName<Button>("SendButton"));
                host.WaitFor("meeting:ask-question", e => (string)e["data"]["message"]["text"] == "What is the plan for next year?");
                Device.WaitFor<MeetingsPage>();
            }
            using (var guest = AsHost())
            {
                var since = Device.LineCount;
                // This question event comes from the Core.Events namespace, not the
                // SocketServer.Events one imported above.
                guest.Send(new Com.BribeRa.LiveMeetings.Core.Events.AskQuestionEvent(guest.Hash, guest.Me, "Will there be a recording?"));
                var questions = ViewModel.AnswerQuestionViewModel;
                Device.Until(() => questions.Questions.Any(q => q.Question == "Will there be a recording?"), "question received");
                // The new question is announced as a printed badge line with the count 1.
                Device.Until(() => Device.Printed("BADGE: Questions 1", since), "badge shown");
                Device.Activate(page.ToolbarItems.First());
                var answer = Device.WaitFor<AnswerQuestionsPage>();
                // Answering a question removes it from the list at once.
                questions.AnswerCommand.Execute(questions.Questions.First());
                Assert.Empty(questions.Questions);
                // The answer page's single toolbar item hides questions, sent as a false visible
                // state.
                Device.Activate(answer.ToolbarItems.Single());
                guest.WaitFor("meeting:toggle-question-visibility", e => !(bool)e["data"]["newVisibleState"]);
            }
        }

        [Fact]
        public async Task HostPresentsSlidesInALanguageAndEnds()
        {
            using (var guest = AsHost())
            {
                Device.Tap(Device.Field<ThemeImage>(page, "ImagePresentations"));
                var presentations = Device.WaitFor<PresentationsPage>();
                var viewModel = (PresentationsPageViewModel)presentations.BindingContext;
                // Two presentations are expected, one of them corporate.
                Device.Until(() => viewModel.Presentations?.Count == 2, "presentations listed");
                var list = presentations.FindByName<ListView>("ListPresentations");
                // The action sheet answer picks the language, and the started presentation's id
                // shows that language was used.
                Host.AnswerActionSheet = sheet => "Español";
                Device.Tap(Icons(Row(list, viewModel.Presentations.First(p => p.Corporate))).Single());
                guest.WaitFor("media-presenter:presentation:start", e => (string)e["data"]["presentation"]["id"] == "P2-es");
                Device.WaitFor<MeetingsPage>();

                Device.Tap(Device.Field<ThemeImage>(page, "ImagePresentations"));
                presentations = Device.WaitFor<PresentationsPage>();
                presentations.FindByName<ListView>("ListPresentations").SelectedItem = viewModel.Presentations.First(p => !p.Corporate);
                Device.WaitFor<MeetingsPage>();
                // The non-corporate presentation is started by selecting it in the list and opens
                // at slide 1.
                Device.Until(() => ViewModel.Presentation?.Id == "P1" && ViewModel.SlideNumber == 1, "slide 1 shown");
                var controls = Device.Field<StackLayout>(page, "PresenterControls");
                // The third presenter control advances the slide, which the guest sees as slide
                // number 2.
                Device.Tap((View)controls.Children[2]);
                guest.WaitFor("media-presenter:presentation:change-slide", e => (int)e["data"]["newSlideNumber"] == 2);
                Device.Until(() => ViewModel.SlideNumber == 2, "slide 2 shown");
                guest.Send(new PresentationChangeSlideEvent(guest.Hash, guest.Me, 3));
                Device.Until(() => ViewModel.SlideNumber == 3, "slide 3 shown");
                // At slide 3 of 3 the next-slide control is disabled and the previous-slide
                // control enabled.
                Assert.Equal("3 / 3", ViewModel.CurrentSlideNumber);
                Assert.False(ViewModel.AllowNextSlide);
                Assert.True(ViewModel.AllowPreviousSlide);
                // A true playback state is sent as play and a false one as pause.
                Device.Field<VideoPlayer>(page, "VideoSlide").PlaybackStatusChanged(true, 1.5);
                guest.WaitFor("media-presenter:presentation:video:play");
                Device.Field<VideoPlayer>(page, "VideoSlide").PlaybackStatusChanged(false, 2.5);
                guest.WaitFor("media-presenter:presentation:video:pause");
                Device.Tap(Device.Field<ThemeImage>(page, "EndPresentation"));
                guest.WaitFor("media-presenter:presentation:end");
                Device.Until(() => ViewModel.Presentation == null, "presentation closed");
            }
            using (var host = AsGuest())
            {
                // A presentation with an empty slide list must still start and end on the guest's
                // side.
                host.Send(new PresentationStartEvent(host.Hash, host.Me, new MeetingPresentation { Id = "EMPTY", Slides = new System.Collections.Generic.List<PresentationSlide>() }));
                Device.Until(() => ViewModel.Presentation?.Id == "EMPTY", "a presentation without slides started");
                host.Send(new PresentationEndEvent(host.Hash, host.Me));
                Device.Until(() => ViewModel.Presentation == null, "and ended");
            }
        }

        [Fact]
        public async Task WhiteboardShowsDrawsUndoesRedoesClearsAndItsPaletteSwitchesTools()
        {
            using (var guest = AsHost())
            {
                var board = Device.Field<Whiteboard>(page, "Whiteboard");
                Device.Tap(Device.Field<ThemeImage>(page, "ImageWhiteboard"));
                guest.WaitFor("whiteboard:toggle-visibility", e => (bool)e["data"]["newVisibleState"]);
                Device.Until(() => board.IsVisible, "board shown");
                // A finished stroke of two points is sent as a draw event with exactly those two
                // path points.
                board.StrokeFinished(new[] { new Point(1, 1), new Point(20, 30) });
                guest.WaitFor("whiteboard:draw", e => e["data"]["pathPoints"].Count() == 2);

                var stroke = new WhiteboardDraw { Action = "draw", Marker = new WhiteboardMarker { Color = "rgba(255,0,0,1)", Width = 4, Type = "marker" }, PathPoints = new System.Collections.Generic.List<WhiteboardPathPoint> { new WhiteboardPathPoint { X = 5, Y = 5 } } };
                guest.Send(new WhiteboardDrawEvent(guest.Hash, guest.Me, stroke));
                // The guest's red stroke is added as the second stroke and keeps its colour.
                Device.Until(() => board.Strokes.Count == 2 && board.Strokes[1].Color == Color.Red, "guest's stroke drawn");
                // The same stroke sent again as an eraser is drawn white, whatever its marker
                // colour says.
                stroke.Marker.Type = "eraser";
                guest.Send(new WhiteboardDrawEvent(guest.Hash, guest.Me, stroke));
                Device.Until(() => board.Strokes.Count == 3 && board.Strokes[2].Color == Color.White, "guest's eraser stroke white");
                // Undo, redo and clear from the guest move the count from 3 to 2, back to 3, then
                // to 0.
                guest.Send(new WhiteboardUndoEvent(guest.Hash, guest.Me));
                Device.Until(() => board.Strokes.Count == 2, "undone");
                guest.Send(new WhiteboardRedoEvent(guest.Hash, guest.Me));
                Device.Until(() => board.Strokes.Count == 3, "redone");
                guest.Send(new WhiteboardClearEvent(guest.Hash, guest.Me));
                Device.Until(() => board.Strokes.Count == 0, "cleared");

                // The palette icon is found by its image file name.
                Device.Tap(Device.Find<ThemeImage>(page, i => i.Source is FileImageSource f && f.File == "ic_palette_black_24dp"));
                var palette = Device.WaitFor<WhiteboardPage>();
                // Tapping the checkbox's parent, the row around it, selects the highlighter.
                Device.Tap((View)palette.FindByName<CheckBox>("HighlighterCheckbox").Parent);
                Assert.Equal(MarkerType.Highlighter, ViewModel.WhiteboardMarker);
                // The marker choices behave like radio buttons: checking eraser unchecks
                // highlighter, and unchecking eraser directly leaves it checked.
                palette.FindByName<CheckBox>("EraserCheckbox").IsChecked = true;
                Assert.Equal(MarkerType.Eraser, ViewModel.WhiteboardMarker);
                Assert.False(palette.FindByName<CheckBox>("HighlighterCheckbox").IsChecked);
                palette.FindByName<CheckBox>("EraserCheckbox").IsChecked = false;
                Assert.True(palette.FindByName<CheckBox>("EraserCheckbox").IsChecked);
                // A colour chosen in the picker becomes the view model's whiteboard colour.
                palette.FindByName<BribeRa.Mobile.ColorPicker.Control.ColorPicker>("ColorPicker").SelectedColor = Color.Blue;
                Assert.Equal(Color.Blue, ViewModel.WhiteboardColor);
            }
        }

        [Fact]
        public async Task AGuestWhoJoinsLaterSeesTheBoardAndTheCamerasAsTheHostLeftThem()
        {
            Device.Start();
            var hash = JoinTests.NewMeeting();
            // Both parties join and set up the meeting before the app does, so everything below
            // must reach the app as state rather than as live events.
            using (var host = Party.Host(hash))
            using (var camera = Party.Guest(hash, "Camera Guest"))
            {
                host.Send(new StartMeetingEvent(hash, host.Me));
                host.Send(new ToggleCameraEvent(hash, host.Me, camera.Me, 1, true));
                host.Send(new VisibilityStateEvent(hash, host.Me, true));
                // Three strokes whose first points have X 1, 2 and 3, followed by one undo.
                foreach (var x in new[] { 1, 2, 3 })
                {
                    host.Send(new WhiteboardDrawEvent(hash, host.Me, MeetingRuleTests.Stroke(x)));
                }
                host.Send(new WhiteboardUndoEvent(hash, host.Me));
                // Joining only after the undo has come back ensures the app's starting state
                // includes it.
                host.WaitFor("whiteboard:undo");
                JoinTests.JoinAsGuest("https://meetings.app.example/" + hash, "Late Guest");
                page = Device.WaitFor<MeetingsPage>();
                var board = Device.Field<Whiteboard>(page, "Whiteboard");
                // The late guest sees only the strokes left after the undo, in order: X 1 and 2.
                Device.Until(() => board.Strokes.Select(s => s.Draw.PathPoints[0].X).SequenceEqual(new float[] { 1, 2 }), "the host's two strokes shown");
                var pods = Device.Field<System.Collections.Generic.Dictionary<string, ParticipantView>>(page, "AttendeePods");
                Device.Until(() => pods.ContainsKey(camera.Me.Id), "the guest already on camera shown");
                // The camera guest already holds pod 1, so the next free pod is 2.
                Assert.Equal(2, ViewModel.NextAvailablePod());
                host.Send(new WhiteboardRedoEvent(hash, host.Me));
                // The undone third stroke is kept for the late guest, so a redo after joining
                // brings it back.
                Device.Until(() => board.Strokes.Select(s => s.Draw.PathPoints[0].X).SequenceEqual(new float[] { 1, 2, 3 }), "the third stroke redone");
            }
        }

        [Fact]
        public async Task BackgroundPresetOrUploadedPhotoReachesBothSides()
        {
            using (var guest = AsHost(loggedIn: true))
            {
                // The invite icon offers an action sheet, and this answer opens the background
                // page.
                Host.AnswerActionSheet = sheet => AppResources.ChangeBackground;
                Device.Tap(Device.Field<ThemeImage>(page, "ImageInvite"));
                var backgrounds = Device.WaitFor<BackgroundPage>();
                var list = backgrounds.FindByName<CollectionView>("BackgroundList");
                list.SelectedItem = ((BackgroundViewModel)backgrounds.BindingContext).Backgrounds.First(b => b.Name == "instant-pay");
                guest.WaitFor("lobby:background:change", e => (string)e["data"]["newBackgroundName"] == "instant-pay");
                // Picking a preset sends its name to the guest and shows the preset's svg as the
                // background.
                Device.Until(() => ViewModel.MeetingBackgroundUrl.EndsWith("instant-pay.svg"), "background shown");

                var photo = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
                // The photo chosen through the ChoosePhoto button is this three-byte file, named
                // through the environment variable.
                Environment.SetEnvironmentVariable("LIVEMEETINGS_PHOTO", photo);
                Device.Tap(Device.Field<ThemeImage>(page, "ImageInvite"));
                backgrounds = Device.WaitFor<BackgroundPage>();
                Device.Click(Device.Find<Button>((View)backgrounds.FindByName<CollectionView>("BackgroundList").Header, b => b.Text == AppResources.ChoosePhoto));
                // An uploaded photo arrives as a newCustomBackground object, not as a preset name,
                // and its url contains a files path.
                var custom = guest.WaitFor("lobby:background:change", e => e["data"]["newCustomBackground"]?.Type == Newtonsoft.Json.Linq.JTokenType.Object);
                Assert.Contains("/files/", (string)custom["data"]["newCustomBackground"]["url"]);
                Environment.SetEnvironmentVariable("LIVEMEETINGS_PHOTO", null);
            }
        }

        [Fact]
        public async Task MeetingSettingsInviteAndCopyTheLink()
        {
            using (AsHost())
            {
                Host.AnswerActionSheet = sheet => AppResources.CopyMeetingLink;
                Device.Tap(Device.Field<ThemeImage>(page, "ImageInvite"));
                // Copying the link shares the meeting-in-progress message with the meeting's URL
                // filled in.
                Device.Until(() => Xamarin.Essentials.Share.LastText == string.Format(AppResources.MessageMeetingInProgress, string.Format(WebServices.MeetingUrl, ViewModel.Meeting.Id)), "link shared");
                Host.AnswerActionSheet = sheet => AppResources.InvitePageTitle;
                Device.Tap(Device.Field<ThemeImage>(page, "ImageInvite"));
                Device.WaitFor<InvitePage>();
            }
        }
    }
}
