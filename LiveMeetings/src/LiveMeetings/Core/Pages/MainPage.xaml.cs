/*
 * Runs the app's flyout shell: a navigation menu beside a detail area that is swapped between the
 * meetings list, settings, an in-meeting page and other menu targets. A menu tap is routed by the
 * item's target type into logout, the meetings list or any other page. While a meeting is active
 * (CurrentMeetingId set), each route first asks whether to leave. Confirming cleans up the meeting
 * page, clears the id and disconnects the socket. Cancelling closes the menu and clears its
 * selection. Joining from the list shows a phone or tablet meeting page, whose leave event returns
 * to the list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using BribeRa.Mobile.Helpers.Models;
using Com.BribeRa.LiveMeetings.Core.Theme;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.Resources;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage
    {
        
        public MainPage(StartPage startPage = StartPage.MyMeetings)
        {
            InitializeComponent();

            // On iOS the swipe gesture that opens the flyout is turned off, so the menu opens only
            // by other means.
            if (Device.RuntimePlatform.Equals("iOS")) 
                IsGestureEnabled = false;

            NavigationMenuPage.ListView.ItemTapped += async (sender, e) =>
            {
                if (e.Item is NavigationItem item)
                {
                    // A menu item whose target is the app type itself stands for logout rather
                    // than a page; Logout(false) runs once no meeting is active or the user has
                    // agreed to leave.
                    if (typeof(LiveMeetingsApp).Equals(item.TargetType)) //Handle logout
                    {
                        if (!string.IsNullOrEmpty(LiveMeetingsApp.CurrentMeetingId))
                        {
                            var result = await DisplayAlert(AppResources.LeaveMeetingTitle, AppResources.LeaveMeetingMessage, AppResources.Ok, AppResources.Cancel);

                            // Confirming expects the current detail to be a NavigationPage whose
                            // root implements IMeetingsPage, so that page can release the meeting
                            // before the id is cleared and the socket closed.
                            if (result)
                            {
                                ((IMeetingsPage)((NavigationPage)Detail).RootPage).CleanupMeetingForExit();
                                LiveMeetingsApp.CurrentMeetingId = null;
                                LiveMeetingsApp.SocketServer.Disconnect();
                            }
                            else { IsPresented = false; NavigationMenuPage.ListView.SelectedItem = null; return; }
                        }
    			        ((LiveMeetingsApp)Application.Current).Logout(false);
                        
                    }
                    else 
                    {
                        if (typeof(MyMeetingsPage).Equals(item.TargetType))
                        {
                            if (!string.IsNullOrEmpty(LiveMeetingsApp.CurrentMeetingId))
                            {
                                var result = await DisplayAlert(AppResources.LeaveMeetingTitle, AppResources.LeaveMeetingMessage, AppResources.Ok, AppResources.Cancel);

                                if (result)
                                {
                                    ((IMeetingsPage)((NavigationPage)Detail).RootPage).CleanupMeetingForExit();
                                    LiveMeetingsApp.CurrentMeetingId = null;
                                    LiveMeetingsApp.SocketServer.Disconnect();
                                }
                                else{ IsPresented = false; NavigationMenuPage.ListView.SelectedItem = null; return; }
                            }
                            // The swap goes through changeDetailPage, which is not awaited, so
                            // IsPresented is set to false first. On Android the flyout therefore
                            // starts closing about 500 ms before the new detail appears.
                            changeDetailPage (()=>{
                                ShowMyMeetings();
                            });
                            IsPresented = false;
                        }
                        else //Handle for every other page
                        {
                            if (!string.IsNullOrEmpty(LiveMeetingsApp.CurrentMeetingId))
                            {
                                var result = await DisplayAlert(AppResources.LeaveMeetingTitle, AppResources.LeaveMeetingMessage, AppResources.Ok, AppResources.Cancel);

                                if (result)
                                {
                                    ((IMeetingsPage)((NavigationPage)Detail).RootPage).CleanupMeetingForExit();
                                    LiveMeetingsApp.CurrentMeetingId = null;
                                    LiveMeetingsApp.SocketServer.Disconnect();
                                }
                                else{ IsPresented = false; NavigationMenuPage.ListView.SelectedItem = null; return; }
                            }
                            changeDetailPage(()=>{
                                // Any other target type is built by reflection, so it must be a
                                // Page with a parameterless constructor, or the cast or
                                // CreateInstance throws.
                                Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType)) { BarBackgroundColor = ThemeHelper.Theme.PrimaryColor, BarTextColor = Color.White };
                            });
                            IsPresented = false;
                        }
                    }
                }
            };

            // Settings as the start page also highlights menu entry 1, so the menu matches the
            // shown detail; MyMeetings leaves the selection as it is.
            switch (startPage)
            {
                case StartPage.MyMeetings:
                    ShowMyMeetings();
                    break;
                case StartPage.Settings:
                    ShowSettings();
                    NavigationMenuPage.SelectedItem = 1;
                    break;
            }
        }

        /// <summary>
        /// A fresh list page is built on each call, and its JoinMeeting event is wired to this
        /// page's JoinMeeting, so choosing a meeting replaces the detail.
        /// </summary>
        public void ShowMyMeetings()
        {
            var myMeetingsPage = new MyMeetingsPage();

			myMeetingsPage.JoinMeeting += (object sender, MeetingEventArgs args) => {
				JoinMeeting(args.Meeting);
            };

			Detail = new NavigationPage(myMeetingsPage) { BarBackgroundColor = ThemeHelper.Theme.PrimaryColor, BarTextColor = Color.White };
        }

        public void ShowSettings()
        {
			var settingsPage = new SettingsPage();
			Detail = new NavigationPage(settingsPage) { BarBackgroundColor = ThemeHelper.Theme.PrimaryColor, BarTextColor = Color.White };
		}

        public void JoinMeeting(Core.Models.Meeting meeting)
		{
			// Only phone and tablet idioms get a meeting page; on any other idiom Detail stays
			// unchanged, though the menu selection is still cleared.
			if (Device.Idiom.Equals(TargetIdiom.Phone))
			{
				var meetingsPage = new MeetingsPage(meeting);
				meetingsPage.LeaveMeeting += () => {
					LeaveMeeting();
				};
				Detail = new NavigationPage(meetingsPage) { BarBackgroundColor = ThemeHelper.Theme.PrimaryColor, BarTextColor = Color.White };
			}
			else if (Device.Idiom.Equals(TargetIdiom.Tablet))
			{
				var meetingsPageTablet = new MeetingsPageTablet(meeting);
				meetingsPageTablet.LeaveMeeting += () =>
				{
					LeaveMeeting();
				};
				Detail = new NavigationPage(meetingsPageTablet) { BarBackgroundColor = ThemeHelper.Theme.PrimaryColor, BarTextColor = Color.White };
			}

			NavigationMenuPage.ListView.SelectedItem = null;
		}

        /// <summary>
        /// Both the socket and the OpenTok session are disconnected, and the id is cleared, before
        /// the list is shown again. Without this, the menu would still ask to leave a meeting.
        /// </summary>
        public void LeaveMeeting()
		{
			LiveMeetingsApp.SocketServer.Disconnect();
			DependencyService.Get<IOpenTokService>().Disconnect();
			LiveMeetingsApp.CurrentMeetingId = null;
			ShowMyMeetings();
		}

        /// <summary>
        /// On Android the action waits 500 ms; on iOS it runs at once; on any other platform it is
        /// never run.
        /// </summary>
        private async void changeDetailPage(Action action){
            if(Device.RuntimePlatform.Equals("Android")){
                await Task.Delay(500);
                action();
            }else if(Device.RuntimePlatform.Equals("iOS")){
                action();
            }
            
        }
    }

    /// <summary>
    /// Carries the meeting chosen on the meetings list to whatever handles JoinMeeting.
    /// </summary>
    public class MeetingEventArgs : EventArgs
    {
        public Core.Models.Meeting Meeting { get; set; }
        public MeetingEventArgs()
        {

        }
    }
}
