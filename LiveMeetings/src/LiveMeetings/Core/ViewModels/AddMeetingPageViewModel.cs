/*
 * Backs the page for creating or editing a meeting. It wraps a MeetingLookup, shows its start and
 * recurrence dates in local time while storing them in UTC, and turns the model into form
 * parameters for the web service. SaveMeeting picks one of three requests: a PUT update when the
 * meeting already has a hash, a recurrence create when the recurring flag is set, or a plain
 * create. Each request replaces the message of an error response with a localized text, and
 * IsLoading is raised around the call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Polly;
using BribeRa.Mobile.WebServices.Models;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels {
	public class AddMeetingPageViewModel : LiveMeetingsWebServiceViewModel {
		/// <summary>
		/// The model that every wrapped property reads and writes; the constructor sets it, so the
		/// properties assume it is not null.
		/// </summary>
		public MeetingLookup Meeting { get; set; }
		/// <summary>
		/// Reads the stored UTC start as local time, e.g. at UTC+2 a stored 12:30 shows as 14:30.
		/// </summary>
		public DateTime MeetingStartDate {
			get { return Meeting.StartDate.ToLocalTime(); }
			// Keeps the local hour, minute and second and replaces only the date, so date and
			// time pickers can be set in either order; the start is stored in UTC.
			set { var m = Meeting.StartDate.ToLocalTime(); Meeting.StartDate = new DateTime(value.Year, value.Month, value.Day, m.Hour, m.Minute, m.Second, DateTimeKind.Local).ToUniversalTime(); }
		}
		public TimeSpan MeetingStartTime {
			get { return Meeting.StartDate.ToLocalTime().TimeOfDay; }
			// Keeps the local date and replaces only the time of day; seconds come from the
			// picker's TimeSpan.
			set { var m = Meeting.StartDate.ToLocalTime(); Meeting.StartDate = new DateTime(m.Year, m.Month, m.Day, value.Hours, value.Minutes, value.Seconds, DateTimeKind.Local).ToUniversalTime(); }
		}
		/// <summary>
		/// Unlike the date properties, these two flags raise change notifications, so bindings that
		/// depend on them update.
		/// </summary>
		public bool PrivateMeeting {
			get { return Meeting.PrivateMeeting; }
			set { Meeting.PrivateMeeting = value; OnPropertyChanged("PrivateMeeting"); }
		}
		public bool RecurringMeeting {
			get { return Meeting.RecurringMeeting; }
			set { Meeting.RecurringMeeting = value; OnPropertyChanged("RecurringMeeting"); }
		}
		/// <summary>
		/// Stored in UTC like the start; createRecurringMeeting sends it through formatDate.
		/// </summary>
		public DateTime RecurrenceEndDate {
			get { return Meeting.RecurrenceEndDate.ToLocalTime(); }
			set { Meeting.RecurrenceEndDate = value.ToUniversalTime(); }
		}

		/// <summary>
		/// Builds a new list of localized labels on each read; createRecurringMeeting maps the
		/// chosen label back to the API value by exact text, so a label added here needs a matching
		/// branch there.
		/// </summary>
		public List<string> RecurrenceTypes {
			get {
				return new List<string>() {
					AppResources.RecurrenceDaily,
					AppResources.RecurrenceWeekday,
					AppResources.RecurrenceWeekly,
					AppResources.RecurrenceMonthly,
					AppResources.RecurrenceYearly
				};
			}
		}

		/// <summary>
		/// True for a new meeting; the constructor clears it when an existing meeting is edited.
		/// </summary>
		public bool AllowRecurrence {
			get;set;
		} = true;

		/// <summary>
		/// A null meeting starts a new one set to the current UTC time; a given meeting is edited
		/// as it is.
		/// </summary>
		public AddMeetingPageViewModel(MeetingLookup meeting = null) {
			if (meeting == null) {
				Meeting = meeting == null ? new MeetingLookup() : meeting;
				Meeting.StartDate = DateTime.UtcNow;
			} else {
				Meeting = meeting;
				AllowRecurrence = false;
			}
		}

		/// <summary>
		/// A non-blank hash means the meeting exists on the server, so it is updated; otherwise the
		/// recurring flag picks between the two create calls.
		/// </summary>
		public async Task<WebServiceError> SaveMeeting() {
			IsLoading = true;
			WebServiceError result = null;
			if (!string.IsNullOrWhiteSpace(Meeting.Hash)) {
				result = await updateMeeting();
			} else {
				if (Meeting.RecurringMeeting) {
					result = await createRecurringMeeting();
				} else {
					result = await createMeeting();
				}
			}
			    
			IsLoading = false;
			return result;
		}

		async Task<MeetingLookup> createMeeting() {
			// A nonzero RecurrenceId ties the new meeting to an existing recurrence, so
			// isRecurring and meetingRecurrenceId are sent too, and an error gets the update
			// message rather than the create one.
			if (Meeting.RecurrenceId != 0) {
				var createParams = new List<KeyValuePair<string, string>>();

				createParams.Add(new KeyValuePair<string, string>("name", Meeting.Name));
				createParams.Add(new KeyValuePair<string, string>("startDate", formatDate(Meeting.StartDate)));
				// The whole local offset is sent in hours, so a zone such as +05:30 is sent as
				// "5.5".
				createParams.Add(new KeyValuePair<string, string>("utcOffset", TimeZoneInfo.Local.GetUtcOffset(Meeting.StartDate).TotalHours.ToString(CultureInfo.InvariantCulture)));
				createParams.Add(new KeyValuePair<string, string>("isPrivate", Meeting.PrivateMeeting ? "true" : "false"));
				createParams.Add(new KeyValuePair<string, string>("isRecurring", "true"));
				createParams.Add(new KeyValuePair<string, string>("meetingRecurrenceId", Meeting.RecurrenceId.ToString()));

				// Only a null description is left out; an empty one is sent, unlike in
				// updateMeeting, which skips blank text.
				if (Meeting.Description != null) {
					createParams.Add(new KeyValuePair<string, string>("description", Meeting.Description));
				}
				var response = await Post<MeetingLookup>(GetMeetingCreateUrl(), createParams.ToArray());
				if (response.IsError) {
					response.Message = AppResources.UpdateMeetingError;
				}
				return response;
			} else {
				var createParams = new List<KeyValuePair<string, string>>();

				createParams.Add(new KeyValuePair<string, string>("name", Meeting.Name));
				createParams.Add(new KeyValuePair<string, string>("startDate", formatDate(Meeting.StartDate)));
				createParams.Add(new KeyValuePair<string, string>("utcOffset", TimeZoneInfo.Local.GetUtcOffset(Meeting.StartDate).TotalHours.ToString(CultureInfo.InvariantCulture)));
				createParams.Add(new KeyValuePair<string, string>("isPrivate", Meeting.PrivateMeeting ? "true" : "false"));

				if (Meeting.Description != null) {
					createParams.Add(new KeyValuePair<string, string>("description", Meeting.Description));
				}
				var response = await Post<MeetingLookup>(GetMeetingCreateUrl(), createParams.ToArray());
				if (response.IsError) {
					response.Message = AppResources.CreateMeetingError;
				}
				return response;
			}
		}

		async Task<RecurrenceLookup> createRecurringMeeting() {
			var createParams = new List<KeyValuePair<string, string>>();

			// Stays empty when the chosen label matches none of the five, e.g. when no frequency
			// was picked, and is then sent empty.
			string recurrenceFrequency = "";

			// string.Equals compares ordinally, so the stored frequency must be exactly one of the
			// labels from RecurrenceTypes.
			if (string.Equals(Meeting.RecurrenceFrequency, AppResources.RecurrenceDaily)) {
				recurrenceFrequency = "daily";
			} else if (string.Equals(Meeting.RecurrenceFrequency, AppResources.RecurrenceWeekday)) {
				recurrenceFrequency = "weekdaily";
			} else if (string.Equals(Meeting.RecurrenceFrequency, AppResources.RecurrenceWeekly)) {
				recurrenceFrequency = "weekly";
			} else if (string.Equals(Meeting.RecurrenceFrequency, AppResources.RecurrenceMonthly)) {
				recurrenceFrequency = "monthly";
			} else if (string.Equals(Meeting.RecurrenceFrequency, AppResources.RecurrenceYearly)) {
				recurrenceFrequency = "yearly";
			}

			createParams.Add(new KeyValuePair<string, string>("name", Meeting.Name));
			createParams.Add(new KeyValuePair<string, string>("startDate", formatDate(Meeting.StartDate)));
			createParams.Add(new KeyValuePair<string, string>("isPrivate", Meeting.PrivateMeeting ? "true" : "false"));
			createParams.Add(new KeyValuePair<string, string>("recurrenceFrequency", recurrenceFrequency));
			createParams.Add(new KeyValuePair<string, string>("recurrenceEndDate", formatDate(Meeting.RecurrenceEndDate)));

			if (Meeting.Description != null) {
				createParams.Add(new KeyValuePair<string, string>("description", Meeting.Description));
			}

			// Posts to the recurrence endpoint and returns a RecurrenceLookup; no utcOffset is
			// sent for recurring meetings.
			var response = await Post<RecurrenceLookup>(GetMeetingRecurrenceCreateUrl(), createParams.ToArray());
			if (response.IsError) {
				response.Message = AppResources.CreateMeetingError;
			}
			return response;
		}

		/// <summary>
		/// Sends only name, start and privacy with PUT to the hash-specific URL; recurrence fields
		/// and the offset are not sent.
		/// </summary>
		async Task<MeetingLookup> updateMeeting() {
			var createParams = new List<KeyValuePair<string, string>>();

			createParams.Add(new KeyValuePair<string, string>("name", Meeting.Name));
			createParams.Add(new KeyValuePair<string, string>("startDate", formatDate(Meeting.StartDate)));
			createParams.Add(new KeyValuePair<string, string>("isPrivate", Meeting.PrivateMeeting ? "true" : "false"));

			if (!string.IsNullOrWhiteSpace(Meeting.Description)) {
				createParams.Add(new KeyValuePair<string, string>("description", Meeting.Description));
			}

			var response = await Put<MeetingLookup>(GetMeetingUpdateUrl(Meeting.Hash), createParams.ToArray());
			if (response.IsError) {
				response.Message = AppResources.UpdateMeetingError;
			}
			return response;
		}

		/// <summary>
		/// Writes a stored date, which is UTC, as ISO 8601 with a literal Z, e.g. 14:30 local at
		/// UTC+2, stored as 12:30, gives "2024-05-01T12:30:00Z".
		/// </summary>
		string formatDate(DateTime date) {
			// SpecifyKind only relabels the value without shifting it, so callers must pass dates
			// already in UTC, as the stored model fields are.
			return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
		}
	}
}
