/*
 * Drives the tablet meeting page in landscape against a second `Party` that sends and receives
 * socket events. xUnit builds a new instance for every test. Its constructor sets the tablet idiom
 * and a 1280x800 screen before any helper starts the app, and `Dispose` ends the meeting and
 * clears both variables. `AsGuest` and `AsHost` put the device into a live meeting from either
 * side. They store the page in `page` and return the other party, which each test disposes through
 * `using`. Each test then opens one side panel with `Panel`, acts on its controls, and waits for
 * the matching event on the other party, or the reverse.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Events;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LiveMeetings.Tests
{
    /// <summary>
    /// The meeting on a tablet, held in landscape: its side panels against a Party.
    /// </summary>
    public class TabletTests : IDisposable
    {
        /// <summary>
        /// Assigned only by `AsGuest` or `AsHost`; `Dispose` skips cleanup through the
        /// null-conditional call when a test fails before either ran.
        /// </summary>
        private MeetingsPageTablet page;

        public TabletTests()
        {
            Environment.SetEnvironmentVariable("LIVEMEETINGS_IDIOM", "Tablet");
            Environment.SetEnvironmentVariable("LIVEMEETINGS_SCREEN", "1280x800");
        }

        public void Dispose()
        {
            ((IMeetingsPage)page)?.CleanupMeetingForExit();
            Environment.SetEnvironmentVariable("LIVEMEETINGS_IDIOM", null);
            Environment.SetEnvironmentVariable("LIVEMEETINGS_SCREEN", null);
        }

        /// <summary>
        /// Only valid after `page` has been assigned; the cast throws if the page is bound to
        /// another view model type.
        /// </summary>
        private MeetingsPageViewModel ViewModel => (MeetingsPageViewModel)page.BindingContext;

        /// <summary>
        /// The host starts the meeting before the guest joins by link, so the device should land
        /// straight on the tablet meeting page. The host party is returned for sending events and
        /// awaiting replies.
        /// </summary>
        private Party AsGuest()
        {
            Device.Start();
            var hash = JoinTests.NewMeeting();
            var host = Party.Host(hash);
            host.Send(new StartMeetingEvent(hash, host.Me));
            JoinTests.JoinAsGuest("https://meetings.app.example/" + hash, "Tablet Guest");
            page = Device.WaitFor<MeetingsPageTablet>();
            return host;
        }

        /// <summary>
        /// Logs in and creates a launch token for a fresh meeting, which is expected to open the
        /// meeting page. `IsFaulted` only reflects the task's state at the moment of the check.
        /// Start Meeting is clicked only after the guest shows up in the participant list. Then the
        /// helper waits until the guest has received "meeting:start".
        /// </summary>
        private Party AsHost()
        {
            Device.Start();
            var myMeetings = (MyMeetingsViewModel)Device.LogIn().BindingContext;
            var hash = JoinTests.NewMeeting();
            Assert.False(myMeetings.CreateLaunchToken(new MeetingLookup { Hash = hash, Name = "Tablet", OpenTokSession = "session-" + hash }).IsFaulted);
            page = Device.WaitFor<MeetingsPageTablet>();
            var guest = Party.Guest(hash, "Party Guest");
            Device.Until(() => ViewModel.ParticipantsViewModel.Participants?.Any(p => p.Id == guest.Me.Id) == true, "guest listed");
            Device.Click(Device.Find<Button>(page, b => b.Text == AppResources.StartMeeting));
            guest.WaitFor("meeting:start");
            return guest;
        }

        /// <summary>
        /// The optional icon file picks between toolbar items that share the same text. The final
        /// cast throws if the named view is not a `T`.
        /// </summary>
        private T Panel<T>(string toolbar, string frame, string icon = null) where T : View
        {
            Device.Activate(page.ToolbarItems.First(item => item.Text == toolbar && (icon == null || ((FileImageSource)item.IconImageSource).File == icon)));
            var panel = page.FindByName<View>(frame);
            Device.Until(() => panel.IsVisible, frame + " open");
            return (T)panel;
        }

        /// <summary>
        /// Builds a fresh cell from the list's item template and binds it to `item`, so the row's
        /// controls can be tapped without depending on which rows the `ListView` has rendered. The
        /// template must produce a `ViewCell`.
        /// </summary>
        private View Row(string list, object item)
        {
            var cell = (ViewCell)page.FindByName<ListView>(list).ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell.View;
        }

        [Fact]
        public async Task ChatPanelOpensIntoTheSideColumnSendsAndReceives()
        {
            using (var host = AsGuest())
            {
                Panel<Frame>(AppResources.Chat, "ChatFrame");
                var column = page.FindByName<ColumnDefinition>("SideColumn");
                // In landscape the open panel is expected to widen the side column to 2.5 stars;
                // the tolerance absorbs floating-point error.
                Device.Until(() => Math.Abs(column.Width.Value - 2.5) < 0.001 && column.Width.IsStar, "side column open at 2.5 stars");
                host.Send(new ChatEvent(host.Hash, host.Me, "To the tablet"));
                var list = page.FindByName<ListView>("ListMessages");
                // The host's message must appear before the tablet has sent anything, which shows
                // that receiving works on its own.
                Device.Until(() => (list.ItemsSource as System.Collections.Generic.IEnumerable<ChatMessage>)?.Any(m => m.Text == "To the tablet") == true, "message shown before sending any");
                page.FindByName<Entry>("EntryMessage").Text = "From the tablet";
                Device.Tap(page.FindByName<View>("ImageSend"));
                host.WaitFor("popup:chat:new-message", e => (string)e["data"]["message"]["text"] == "From the tablet");
            }
        }

        [Fact]
        public async Task RotatingKeepsTheOpenPanelInTheSideColumn()
        {
            using (AsGuest())
            {
                var chat = Panel<Frame>(AppResources.Chat, "ChatFrame");
                var column = page.FindByName<ColumnDefinition>("SideColumn");
                Device.Until(() => Math.Abs(column.Width.Value - 2.5) < 0.001, "open in landscape");
                // In landscape the chat frame sits in column 1, row 0, spanning one row.
                Assert.Equal((1, 0, 1), (Grid.GetColumn(chat), Grid.GetRow(chat), Grid.GetRowSpan(chat)));
                Host.Rotate();
                // In portrait the side column is expected at 3 stars, and the video layout moves
                // to row 1 while the chat frame stays visible.
                Device.Until(() => column.Width.Value == 3 && column.Width.IsStar, "portrait width");
                Assert.True(chat.IsVisible);
                Assert.Equal(1, Grid.GetRow(page.FindByName<View>("VideoLayout")));
                Host.Rotate();
                Device.Until(() => Math.Abs(column.Width.Value - 2.5) < 0.001, "landscape width");
                Assert.True(chat.IsVisible);
                // Back in landscape the frame returns to column 1, spanning one column, at row 0,
                // spanning one row.
                Assert.Equal((1, 1, 0, 1), (Grid.GetColumn(chat), Grid.GetColumnSpan(chat), Grid.GetRow(chat), Grid.GetRowSpan(chat)));
                Device.Activate(page.ToolbarItems.First(item => item.Text == AppResources.Chat));
                // Activating the same toolbar item again toggles the panel shut, and the side
                // column collapses to zero width.
                Device.Until(() => !chat.IsVisible && column.Width.Value == 0, "panel closed");
            }
        }

        [Fact]
        public async Task ParticipantsPanelLetsTheHostMuteAGuest()
        {
            using (var guest = AsHost())
            {
                Panel<Frame>(AppResources.Participants, "ParticipantsFrame");
                var participant = ViewModel.ParticipantsViewModel.Participants.First(p => p.Id == guest.Me.Id);
                // The tap goes to the `ThemeImage` in the guest's row. The guest then expects a
                // mute toggle whose new state is true.
                Device.Tap(Device.Find<ThemeImage>(Row("ListParticipants", participant)));
                guest.WaitFor("participant:toggle-mute", e => (bool)e["data"]["newMuteState"]);
            }
        }

        [Fact]
        public async Task PresentationsPanelStartsAPresentationAndPicksASlide()
        {
            using (var guest = AsHost())
            {
                Panel<Frame>(AppResources.Presentations, "PresentationListFrame");
                Device.Until(() => ViewModel.PresentationsViewModel.Presentations?.Count == 2, "presentations listed");
                // Two presentations are expected, and the first one that is not corporate is
                // picked, which should start it for the guest.
                page.FindByName<ListView>("ListPresentations").SelectedItem = ViewModel.PresentationsViewModel.Presentations.First(p => !p.Corporate);
                guest.WaitFor("media-presenter:presentation:start");
                var slides = page.FindByName<ListView>("ListSlides");
                Device.Until(() => slides.ItemsSource != null, "slides listed");
                // Slides are indexed from zero but numbered from one in the event, so `Slides[1]`
                // must arrive as `newSlideNumber` 2.
                slides.SelectedItem = ViewModel.Presentation.Slides[1];
                guest.WaitFor("media-presenter:presentation:change-slide", e => (int)e["data"]["newSlideNumber"] == 2);
            }
        }

        [Fact]
        public async Task PalettePanelSwitchesToolsAndColour()
        {
            using (AsHost())
            {
                Panel<Frame>(AppResources.Whiteboard, "WhiteboardPaletteFrame");
                // The tool checkboxes act as exclusive choices: checking the highlighter sets the
                // view model's marker type and unchecks the marker box.
                page.FindByName<CheckBox>("HighlighterCheckbox").IsChecked = true;
                Assert.Equal(MarkerType.Highlighter, ViewModel.WhiteboardMarker);
                Assert.False(page.FindByName<CheckBox>("MarkerCheckbox").IsChecked);
                // A colour picked in the palette must reach both the view model and the preview
                // box.
                page.FindByName<BribeRa.Mobile.ColorPicker.Control.ColorPicker>("ColorPicker").SelectedColor = Color.Green;
                Assert.Equal(Color.Green, ViewModel.WhiteboardColor);
                Assert.Equal(Color.Green, page.FindByName<BoxView>("ColorPreview").Color);
            }
        }

        [Fact]
        public async Task QuestionsPanelAsksAsAGuestAndListsForTheHost()
        {
            using (var host = AsGuest())
            {
                Panel<Frame>("Questions", "QuestionsFrame", "ic_question_white_24dp");
                page.FindByName<Editor>("QuestionEditor").Text = "Is there a recording of this?";
                Device.Click(page.FindByName<Button>("SendQuestionButton"));
                host.WaitFor("meeting:ask-question", e => (string)e["data"]["message"]["text"] == "Is there a recording of this?");
            }
            ((IMeetingsPage)page).CleanupMeetingForExit();
            using (var guest = AsHost())
            {
                // The question is sent before the panel is opened, so the list must already hold
                // exactly one entry when it appears.
                guest.Send(new AskQuestionEvent(guest.Hash, guest.Me, "Can you share the slides?"));
                Panel<Frame>("Questions", "QuestionsFrame", "ic_question_white_24dp");
                var list = page.FindByName<CollectionView>("ListQuestions");
                Device.Until(() => ((System.Collections.IList)list.ItemsSource).Count == 1, "question listed");
            }
        }

        [Fact]
        public async Task InvitePanelSendsInvites()
        {
            using (AsHost())
            {
                // Every action sheet is answered with the invite option, which opens the invite
                // panel instead of a share target.
                Host.AnswerActionSheet = sheet => AppResources.InvitePageTitle;
                Device.Activate(page.ToolbarItems.First(item => item.Text == AppResources.ShareMeetingLink));
                Device.Until(() => page.FindByName<View>("InvitePeopleFrame").IsVisible, "invite panel open");
                page.FindByName<Entry>("Recipients").Text = "tab@mail.example";
                page.FindByName<Editor>("Body").Text = "From the tablet";
                var done = page.FindByName<View>("ImageInviteDone");
                Assert.True(done.IsVisible);
                // The output line count is recorded first so that `Printed` only looks at output
                // produced after the tap.
                var since = Device.LineCount;
                Device.Tap(done);
                Device.Until(() => Device.Printed("TOAST Success", since), "invite sent");
                // The stub's log must hold an entry carrying the typed message, which shows the
                // invite reached the API.
                Assert.Contains(JArray.Parse(new HttpClient().GetStringAsync(Device.Api + "/stub/log").Result), e => (string)e["message"] == "From the tablet");
                var subject = page.FindByName<Entry>("Subject");
                var body = page.FindByName<Editor>("Body");
                // After sending, the subject and body fields are expected to match the invite view
                // model's values.
                Assert.Equal((ViewModel.InvitePeopleViewModel.Subject, ViewModel.InvitePeopleViewModel.Body), (subject.Text, body.Text));
                subject.Text = "Second round";
                body.Text = "Again from the tablet";
                Device.Tap(done);
                // The second send is polled for until the log holds an entry with both the new
                // subject and the new message.
                Device.Until(() => JArray.Parse(new HttpClient().GetStringAsync(Device.Api + "/stub/log").Result).Any(e => (string)e["subject"] == "Second round" && (string)e["message"] == "Again from the tablet"), "second invite sent");
            }
        }
    }
}
