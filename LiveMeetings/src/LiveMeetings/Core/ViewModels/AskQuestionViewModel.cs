/*
 * Sends a participant's typed question to the meeting over the socket server as an
 * AskQuestionEvent carrying the meeting id and the sender.
 */
using Com.BribeRa.LiveMeetings.Core.Events;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using BribeRa.Mobile.Helpers.Collections;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels {
	public class AskQuestionViewModel : LiveMeetingsWebServiceViewModel {
		Meeting Meeting;



		/// <summary>
		/// A plain flag for the view; setting it raises no change notification.
		/// </summary>
		bool questionsShowing;
		public bool QuestionsShowing {
			get { return questionsShowing; }
			set { questionsShowing = value; }
		}

		public AskQuestionViewModel(Meeting meeting) {
			Meeting = meeting;
		}

		public void SendQuestion(string question){
			var askQuestionEvent = new AskQuestionEvent(Meeting.Id, Meeting.Me, question);
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, askQuestionEvent.ToJObject());

		}
	}
}
