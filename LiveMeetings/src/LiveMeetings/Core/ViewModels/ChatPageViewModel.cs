/*
 * Holds the chat state for one meeting. Outgoing messages, clear requests and visibility toggles
 * are sent as events over the app's socket server. Incoming messages arrive through ReceiveMessage
 * and land in the bound Messages collection, but only while ChatShowing is true, and hiding the
 * chat empties the list. The Meeting passed to the constructor must already have Data loaded,
 * since BatchMode, IsOwner and the toggle all read it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using LiveMeetings.Analytics;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
	public class ChatPageViewModel : LiveMeetingsViewModel
	{

		private Meeting Meeting;
		private ObservableCollection<ChatMessage> messages { get; set; }
		public ObservableCollection<ChatMessage> Messages
		{
			get => messages;
			set
			{
				messages = value;
				OnPropertyChanged(nameof(Messages));
			}
		}

		private bool chatShowing;
		public bool ChatShowing
		{
			get => chatShowing;
			set
			{
				chatShowing = value;
				// Hiding the chat discards the history, so reopening it starts from an empty list.
				if (!value)
				{
					messages.Clear();
				}
			}
		}

		private bool batchMode;
		public bool BatchMode
		{
			get => batchMode;
			set
			{
				batchMode = value;
			}
		}

		private bool batchTimerRunning = false;

		public bool IsOwner => String.Equals(Meeting.Me.Id, Meeting.Data.Owner);
		/// <summary>
		/// ChatVisible yields false while Meeting.Data is null instead of reading the chat module.
		/// </summary>
		public bool ChatVisible => Meeting.Data != null && Meeting.Data.Modules.Chat.Enabled;

		public ChatPageViewModel(Meeting meeting)
		{
			this.Meeting = meeting;
			BatchMode = Meeting.Data.Modules.Chat.BatchMode;
			messages = new ObservableCollection<ChatMessage>();
		}

		public void AddUserMessage(string message)
		{
			ChatEvent chatEvent = new ChatEvent(Meeting.Id, Meeting.Me, message);
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, chatEvent.ToJObject());
		}

		public void ReceiveMessage(ChatMessage message)
		{
			if (ChatShowing)
			{
				message.IsMe = String.Equals(message.Author.Id, Meeting.Me.Id);

				// Strips every colon-delimited span, colons included, so "hi :wave: there" becomes
				// "hi  there". A message made only of such spans ends up blank and is dropped by
				// the length check below.
				message.Text = Regex.Replace(message.Text, @"\:([^:]*)\:", "");
				if (message.Text.Trim().Length > 0)
				{
					// The check runs before adding, so the list tops out at 51 entries: at 51 the
					// oldest entry is removed and the new one brings the count back to 51.
					if (messages.Count > 50)
					{
						AnalyticsHelper.JustLog("AtChatLimit", null);
						messages.RemoveAt(0);
					}
					this.messages.Add(message);
				}
			}
		}

		public void SendClearEvent()
		{
			ChatClearEvent chatClearEvent = new ChatClearEvent(Meeting.Data.Id, Meeting.Me);
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, chatClearEvent.ToJObject());
		}

		public void SendVisibilityToggleEvent()
		{
			// Asks the server to flip the current visibility; nothing changes locally until
			// Meeting.Data reflects the new state.
			ChatToggleEvent chatToggleEvent = new ChatToggleEvent(Meeting.Data.Id, Meeting.Me, !ChatVisible);
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, chatToggleEvent.ToJObject());
		}

		public void ClearMessages()
		{
			this.Messages.Clear();
			OnPropertyChanged(nameof(Messages));
			if (ChatShowing)
			{
				AnalyticsHelper.JustLog("ClearChatMessages", null);
				// Only participants other than the owner are told that the host cleared the chat.
				if (!IsOwner)
				{
					// The toast is posted to the main thread so it can be shown whichever thread
					// calls ClearMessages.
					Device.BeginInvokeOnMainThread(() =>
					{
						LiveMeetingsApp.ToastInfo(AppResources.ChatToastTitle, AppResources.ChatHostClear);
					});
				}
			}
		}

		public ChatMessage GetLastMessage()
		{
			return this.messages.LastOrDefault();
		}
	}
}
