/*
 * Lets a meeting participant pick a background, either a listed one or an uploaded photo, and
 * sends the choice to the meeting over the app's socket connection as a MeetingBackgroundChange
 * event. The view model holds the meeting hash and participant for each event, and decides whether
 * a selection closes the page modally or by a normal pop.
 */
using System;
using System.Threading.Tasks;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using Com.BribeRa.Mobile.SocketServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BackgroundPage : ContentPage
	{
		private BackgroundViewModel ViewModel;

		public BackgroundPage(string meetingHash, MeetingParticipant me)
		{
			InitializeComponent();

			ViewModel = new BackgroundViewModel(meetingHash, me);
			BindingContext = ViewModel;

			TitleBar.DoneTapped += (obj, args) => Navigation.PopModalAsync();
		}

		void OnCancelTapped(System.Object sender, System.EventArgs args) => Navigation.PopModalAsync();

		void BackgroundTapped(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs args)
		{
			var background = BackgroundList.SelectedItem as SocketServer.Events.CustomBackground;
			// A listed background is sent by name alone, with a null path.
			var meetingBackgroundEvent = new MeetingBackgroundChange(ViewModel.MeetingHash, ViewModel.Me,
				background.Name, null);
			LiveMeetingsApp.SocketServer.Emit(EmitType.Send, meetingBackgroundEvent.ToJObject());
			if (ViewModel.UseModalPage)
			{
				Navigation.PopModalAsync();
			}
			else
			{
				Navigation.PopAsync();
			}
		}

		private async void OnCustomBackgroundClicked(System.Object sender, System.EventArgs args)
		{
			var path = await ChoosePhotoAsync();
			// A null or blank path, from a cancelled pick or a failed upload, sends nothing and
			// leaves the page open.
			if (!string.IsNullOrWhiteSpace(path))
			{
				var meetingBackgroundEvent = new MeetingBackgroundChange(ViewModel.MeetingHash, ViewModel.Me,
					"Custom", path);
				LiveMeetingsApp.SocketServer.Emit(EmitType.Send, meetingBackgroundEvent.ToJObject());
				if (ViewModel.UseModalPage)
				{
					await Navigation.PopModalAsync();
				}
				else
				{
					await Navigation.PopAsync();
				}
			}
		}

		private async Task<string> ChoosePhotoAsync()
		{
			try
			{
				if (MediaPicker.IsCaptureSupported)
				{
					var takenPhoto = await MediaPicker.PickPhotoAsync();

					if (takenPhoto != null)
					{
						// The event carries the string returned by the upload, not the local file
						// path.
						return await ViewModel.UploadFile(takenPhoto.FullPath);
					}
				}
			}
			catch (Exception)
			{
			}

			// Exceptions from picking or uploading are swallowed, so callers only see null.
			return null;
		}
	}
}
