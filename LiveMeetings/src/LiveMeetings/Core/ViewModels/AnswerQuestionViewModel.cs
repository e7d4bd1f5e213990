/*
 * Keeps the host's list of participant questions. ReceiveQuestion appends one, AnswerCommand
 * removes one and publishes the remaining count on MessagingCenter, and SendVisibilityToggleEvent
 * tells the meeting over the socket server whether questions are shown.
 */
using System;
using System.Windows.Input;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Events;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.Mobile.SocketServer;
using BribeRa.Mobile.Helpers.Collections;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels {
	public class AnswerQuestionViewModel : LiveMeetingsWebServiceViewModel {
		Meeting Meeting;
		public ICommand AnswerCommand {
			get; private set;
		}

		/// <summary>
		/// Raises no change notification; it starts true from the backing field.
		/// </summary>
		public bool QuestionsVisible{
			get { return questionsVisible;}
			set { questionsVisible = value;}
		}

		ObservableRangeCollection<ParticipantQuestion> questions { get; set; }
		public ObservableRangeCollection<ParticipantQuestion> Questions {
			get { return questions; }
			set { questions = value; OnPropertyChanged("Questions"); }
		}

		bool questionsVisible = true;


		public AnswerQuestionViewModel(Meeting meeting)
		{
			Meeting = meeting;
			Questions = new ObservableRangeCollection<ParticipantQuestion>();

			// The count is published after every answer, even if the question was not in the list.
			AnswerCommand = new Command<ParticipantQuestion>((question) => {
				Questions.Remove(question);
				MessagingCenter.Send(this, Messages.QuestionCount, Questions.Count);
			});
		}

		public void SendVisibilityToggleEvent()
		{
			// Flipped before the event is built so that the event carries the new state.
			QuestionsVisible = !QuestionsVisible;
			var toggleQuestionsEvent = new QuestionsToggleEvent(
				Meeting.Data.Id, Meeting.Me, QuestionsVisible);
			
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, toggleQuestionsEvent.ToJObject());

		}

		public void ReceiveQuestion (MeetingParticipant user, string question, DateTime timestamp ) {
			
			questions.Add(new ParticipantQuestion() {
				User = user, Question = question, TimeStamp = timestamp
			});

		}

	}
}
