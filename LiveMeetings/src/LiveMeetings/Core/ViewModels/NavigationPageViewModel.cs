/*
 * Backs the navigation menu: the constructor fills Items with three fixed entries, and the profile
 * fields pass straight through to the inherited Member.
 */
using System.Collections.Generic;
using BribeRa.Mobile.Helpers.Models;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Util;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class NavigationPageViewModel : LiveMeetingsViewModel
    {

        List<NavigationItem> items;

        public List<NavigationItem> Items {
            get { return items; }
            set { items = value; }
        }
        public string ProfileUrl {
            get
            {
                // No PropertyChanged is raised here for these three values; they are read from
                // Member whenever a binding asks.
                return Member.ProfileImageUrl;
            }
        }
        public string Name
        {
            get
            {
                return Member.Name;
            }

        }
        public string Email
        {
            get
            {
                return Member.Email;
            }
        }

        public NavigationPageViewModel()
        {
            LoadItems();
        }
        public void  LoadItems() {
            // The order here is the menu order. Each entry names a page type to open, except the
            // logout entry, which points at the app type and has no icon. Titles are read from
            // AppResources when the list is built.
            Items = new List<NavigationItem>
            {
                new NavigationItem
                {
                    Icon = "ic_my_meetings_black_24dp",
                    Title = AppResources.NavMyMeetings,
                    TargetType = typeof(MyMeetingsPage)
                },
                 new NavigationItem
                {
                    Icon = "ic_settings_black_24dp",
                    Title = AppResources.NavSettings,
                    TargetType = typeof(SettingsPage)
                },
                 new NavigationItem
                {
                    Title = AppResources.NavLogout,
                    TargetType = typeof(LiveMeetingsApp)
                }
            };
        }
    }
}
