using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using BribeRa.Mobile.Controls;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
    {
        private sealed partial class AttendeeActionsTemplate
        {
            internal MeetingsPageTablet root;
        }
    }
}
