using Com.BribeRa.LiveMeetings.Core.Controllers;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using BribeRa.Mobile.Controls;
using BribeRa.Mobile.Extensions;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
    {
    }
}
