/*
 * Lists three fixed background choices for a meeting and uploads a picked image file to the server
 * under the member's account number and the meeting hash.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using BribeRa.Mobile.Helpers.Collections;
using BribeRa.Mobile.WebServices.Models;
using CustomBackground = Com.BribeRa.LiveMeetings.Core.SocketServer.Events.CustomBackground;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels {
	public class BackgroundViewModel : LiveMeetingsWebServiceViewModel {
		public string MeetingHash { get; set; }
		public MeetingParticipant Me { get; set; }

		ObservableRangeCollection<CustomBackground> backgrounds;

		public ObservableRangeCollection<CustomBackground> Backgrounds {
			get { return backgrounds; }
			set { backgrounds = value; OnPropertyChanged("Backgrounds"); }
		}

		public BackgroundViewModel(string meetingHash, MeetingParticipant me) {
			MeetingHash = meetingHash;
			Me = me;

			setupBackgrounds();
		}

		/// <summary>
		/// Replaces the collection, which raises a change notification, then adds the default and
		/// two named backgrounds with their colors.
		/// </summary>
		void setupBackgrounds() {
			Backgrounds = new ObservableRangeCollection<CustomBackground>();
			Backgrounds.Add(new CustomBackground() { Name = "default", BackgroundColor = "#F5F5F5", Url = "https://meetings.example/images/logos/brand-registered.svg" });
			Backgrounds.Add(new CustomBackground() { Name = "instant-pay", BackgroundColor = "#F5F5F5", Url = "https://meetings.example/images/backgrounds/logos/instant-pay.svg" });
			Backgrounds.Add(new CustomBackground() { Name = "mercedes-madness", BackgroundColor = "#202020", Url = "https://meetings.example/images/backgrounds/logos/mercedes-madness.svg" });
		}

		/// <summary>
		/// Sends the file as image/jpeg under its own name. On success the local copy is deleted
		/// and the returned URL is given back; on error the message is shown through
		/// LiveMeetingsApp.Error and null is returned.
		/// </summary>
		public async Task<string> UploadFile(string path) {
			IsLoading = true;

			var fileName = Path.GetFileName(path);

			using (var file = File.Open(path, FileMode.Open)) {
				var result = await PostFile<UploadFileResponse>(string.Format(WebServices.PostFile, Member.AccountNumber, MeetingHash), fileName, file, "image/jpeg", null);
				if(!result.IsError) {
					File.Delete(path);
					return result.Url;
				} else {
					LiveMeetingsApp.Error(result.Message);
				}
			}
			
			
			IsLoading = false;
			
			return null;
		}
	}
}
