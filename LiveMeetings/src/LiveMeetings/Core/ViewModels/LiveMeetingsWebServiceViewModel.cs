using BribeRa.Mobile.WebServices.Models;
using BribeRa.Mobile.WebServices.ViewModels;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    /// <summary>
    /// Base for the view models that call the web service as the logged-in member, with the
    /// addresses of the calls they make; users/{0} is the member's id.
    /// </summary>
    public abstract class LiveMeetingsWebServiceViewModel : BaseWebServiceViewModel
    {
        /// <summary>
        /// An expired session logs the member out, and the login page says why.
        /// </summary>
        protected LiveMeetingsWebServiceViewModel()
        {
            SessionTimeout += (sender, args) => Device.BeginInvokeOnMainThread(() => ((LiveMeetingsApp)Application.Current).Logout(timeout: true));
        }

        public override string ApplicationName => LiveMeetingsApp.ApplicationName;

        public override int ApplicationVersion => LiveMeetingsApp.Version;

        public override AuthToken Token => LiveMeetingsApp.Token;

        public Member Member => LiveMeetingsApp.Member;

        /// <summary>
        /// On a tablet the secondary pages are shown modally, with their own title bar.
        /// </summary>
        public bool UseModalPage => Device.Idiom == TargetIdiom.Tablet;

        public string GetMeetingLookupUrl(string meetingHash) => string.Format(WebServices.MeetingLookup, meetingHash);

        public string GetCreateUserUrl(string meetingHash) => string.Format(WebServices.CreateUser, meetingHash);

        public string GetAttendeeUrl(string meetingHash, string inviteHash) => string.Format(WebServices.GetAttendee, meetingHash, inviteHash);

        public string GetMeetingCreateUrl() => string.Format(WebServices.MeetingCreate, Member.Id);

        public string GetMeetingRecurrenceCreateUrl() => string.Format(WebServices.MeetingRecurrenceCreate, Member.Id);

        public string GetMeetingUpdateUrl(string meetingHash) => string.Format(WebServices.MeetingUpdate, Member.Id, meetingHash);

        public string SendMeetingInvitesUrl(string meetingHash) => string.Format(WebServices.SendMeetingInvites, Member.Id, meetingHash);

        public string GetMeetingPresentationsUrl(string meetingId) => string.Format(WebServices.MeetingPresentations, meetingId);

        public string GetMeetingPresentationUrl(string meetingId, string presentationId) => string.Format(WebServices.MeetingPresentation, meetingId, presentationId);
    }
}
