/*
 * Shows the app version: Version fills the SettingsVersion template with the version that the
 * platform's IAppInfo service reports, asked afresh on each read.
 */
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class SettingsPageViewModel : LiveMeetingsViewModel
    {
        public string Version
        {
            get
            {
                return string.Format(AppResources.SettingsVersion, DependencyService.Get<IAppInfo>().Version);
            }
        }

        public SettingsPageViewModel()
        {
        }
    }
}
