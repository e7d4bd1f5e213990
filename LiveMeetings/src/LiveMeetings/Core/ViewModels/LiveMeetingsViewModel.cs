using BribeRa.Mobile.Helpers.Models;
using BribeRa.Mobile.WebServices.Models;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    /// <summary>
    /// Base for the view models that make no web-service calls.
    /// </summary>
    public abstract class LiveMeetingsViewModel : ObservableObject
    {
        public Member Member => LiveMeetingsApp.Member;
    }
}
