/*
 * Checks rules the meeting views keep on their own, without a server: the whiteboard's undo and
 * redo history and what it sends, participant lookups, the chat's message cap and text cleaning,
 * and the question length limits. The constructor starts the app and waits for LoginPage. After
 * that the controls and view models are built directly from hand-made Meeting data. Stroke builds
 * a one-point draw event whose X value makes strokes easy to tell apart in the asserts.
 */
using System.Linq;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace LiveMeetings.Tests
{
    public class MeetingRuleTests
    {
        public MeetingRuleTests()
        {
            Device.Start();
            Device.WaitFor<LoginPage>();
        }

        internal static WhiteboardDraw Stroke(int x) =>
            new WhiteboardDraw { Action = "draw", Marker = new WhiteboardMarker { Color = "rgba(0,0,0,1)" }, PathPoints = new System.Collections.Generic.List<WhiteboardPathPoint> { new WhiteboardPathPoint { X = x } } };

        /// <summary>
        /// Ten history calls are made above. Traced: after three strokes and two undos only X=1 is
        /// left. The redo brings back 2. Drawing 4 then discards the redo tail, so the next Redo
        /// has nothing to restore, giving 1,2,4. Clear empties the board, and the Undo after it
        /// must still leave it empty. The board must redraw exactly eight times over all of this.
        /// </summary>
        [Fact]
        public async Task WhiteboardHistoryUndoesRedoesDropsTheRedoTailAndClears()
        {
            var board = new Whiteboard();
            var redraws = 0;
            board.RedrawAction = () => redraws++;
            board.DrawLine(Color.Red, Stroke(1));
            board.DrawLine(Color.Red, Stroke(2));
            board.DrawLine(Color.Red, Stroke(3));
            board.Undo();
            board.Undo();
            Assert.Equal(new float[] { 1 }, board.Strokes.Select(s => s.Draw.PathPoints[0].X));
            board.Redo();
            Assert.Equal(2, board.Strokes.Count);
            board.DrawLine(Color.Blue, Stroke(4));
            board.Redo();
            Assert.Equal(new float[] { 1, 2, 4 }, board.Strokes.Select(s => s.Draw.PathPoints[0].X));
            board.Clear();
            board.Undo();
            Assert.Empty(board.Strokes);
            Assert.Equal(8, redraws);

            WhiteboardDraw sent = null;
            board.DrawEvent += (sender, e) => sent = e.WhiteboardEvent;
            // With AllowEdit still false, a finished stroke sends no draw event.
            board.StrokeFinished(new[] { new Point(3, 4) });
            Assert.Null(sent);
            board.AllowEdit = true;
            board.Marker = MarkerType.Highlighter;
            board.LineColor = Color.FromRgb(255, 0, 0);
            board.LineThickness = 12;
            board.StrokeFinished(new[] { new Point(3, 4) });
            // A red highlighter is sent at half opacity, 0.5 alpha, with the highlighter type and
            // the chosen width. Only the one sent stroke is kept on the board, since Clear emptied
            // it earlier.
            Assert.Equal("rgba(255,0,0,0.5)", sent.Marker.Color);
            Assert.Equal("highlighter", sent.Marker.Type);
            Assert.Equal(12, sent.Marker.Width);
            Assert.Single(board.Strokes);
        }

        [Fact]
        public async Task AMeetingStateWithoutParticipantsKeepsTheListAndItsLookups()
        {
            var guest = new MeetingParticipant { Id = "G1", Name = "Guest" };
            var history = new System.Collections.Generic.Dictionary<string, MeetingParticipant> { ["G1"] = guest };
            var meeting = new Meeting { Me = new MeetingParticipant { Id = "ME" }, Data = new MeetingData { Presenter = "ME", Modules = new Modules { Participants = new ParticipantModule { History = history } } } };
            var participants = new ParticipantsPageViewModel(meeting);
            // The meeting data holds only a participant History and no list. Refreshing with null
            // must still make G1 findable, and removing it must make the lookup return null.
            participants.RefreshParticipants(null).Wait();
            Assert.Same(guest, participants.ParticipantById("G1"));
            participants.RemoveParticipant("G1");
            Assert.Null(participants.ParticipantById("G1"));
        }

        [Fact]
        public async Task ChatKeepsTheNewestMessagesDropsColonTokensAndQuestionsNeedElevenCharacters()
        {
            var me = new MeetingParticipant { Id = "ME", Name = "Me" };
            var chat = new ChatPageViewModel(new Meeting { Me = me, Data = new MeetingData { Modules = new Modules { Chat = new ChatModules() } } });
            // While chat is hidden, received messages are dropped.
            chat.ReceiveMessage(new ChatMessage { Text = "unseen", Author = new ChatAuthor { Id = "X" } });
            Assert.Empty(chat.Messages);
            chat.ChatShowing = true;
            for (var i = 0; i < 60; i++)
            {
                chat.ReceiveMessage(new ChatMessage { Text = "m" + i + " :smile:", Author = new ChatAuthor { Id = i % 2 == 0 ? "ME" : "X" } });
            }
            chat.ReceiveMessage(new ChatMessage { Text = ":wave:", Author = new ChatAuthor { Id = "X" } });
            // The loop sends 60 messages, m0 to m59, and the colon token is cut from each text,
            // leaving for example "m9 ". The ":wave:" message, which is nothing but a token, is
            // not added. The 51 newest remain, m9 to m59. The last one comes from an odd i, so its
            // author is X and it is not mine.
            Assert.Equal(51, chat.Messages.Count);
            Assert.Equal("m9 ", chat.Messages.First().Text);
            Assert.Equal("m59 ", chat.GetLastMessage().Text);
            Assert.False(chat.GetLastMessage().IsMe);

            var ask = new AskQuestionsPage(new AskQuestionViewModel(new Meeting { Me = me }));
            var editor = ask.FindByName<Editor>("QuestionEditor");
            // Ten characters leave Send disabled, and eleven enable it. The editor also caps input
            // at 500 characters.
            editor.Text = new string('q', 10);
            Assert.False(ask.FindByName<Button>("SendButton").IsEnabled);
            editor.Text = new string('q', 11);
            Assert.True(ask.FindByName<Button>("SendButton").IsEnabled);
            Assert.Equal(500, editor.MaxLength);
        }
    }
}
