/*
 * Settings screen that binds its XAML to a newly created view model, with a handler that pushes
 * the privacy policy page onto the navigation stack.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	public partial class SettingsPage : ContentPage
	{
		SettingsPageViewModel ViewModel;
		public SettingsPage()
		{
			InitializeComponent();
			ViewModel = new SettingsPageViewModel();
			BindingContext = ViewModel;
		}

		void ShowPrivacyPolicy(object sender, System.EventArgs args)
		{
			Navigation.PushAsync(new PrivacyPolicyPage());
		}
	}
}
