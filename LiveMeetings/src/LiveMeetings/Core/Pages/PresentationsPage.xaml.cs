/*
 * Lists presentations for selection and starts the chosen one through the view model, closing the
 * page when the start succeeds. Selecting a row starts the id held in its Id, while tapping its
 * language control offers an action sheet of that presentation's languages and starts the matching
 * language's id instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;

namespace Com.BribeRa.LiveMeetings.Core.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PresentationsPage : ContentPage {
        readonly PresentationsPageViewModel ViewModel;

		public PresentationsPage(PresentationsPageViewModel viewModel) {
			InitializeComponent();

            ViewModel = viewModel;
            BindingContext = ViewModel;

            // Pages pushed on top of this one show an empty back button title.
            NavigationPage.SetBackButtonTitle (this, "");
		}

        async void OnPresentationSelected(object sender, SelectedItemChangedEventArgs args) {
            var presentation = args.SelectedItem as PresentationLookup;
            bool success = await ViewModel.StartPresentation(presentation.Id.Id);
            // On failure the page stays open so another choice can be made.
            if (success) {
                await Navigation.PopAsync();
            }
		}

        async void OnLanguageTapped(object sender, EventArgs args) {
            var languages = new List<string>();
            var presentation = (args as TappedEventArgs).Parameter as PresentationLookup;
            foreach (PresentationId id in presentation.Languages) {
                languages.Add(id.Language);
            }
            string action = await DisplayActionSheet(AppResources.ChooseLanguage, AppResources.Cancel, null, languages.ToArray());

            if (action != null && !AppResources.Cancel.Equals(action)) {
                // The labels were collected in the same order as Languages, so the chosen label's
                // index finds its entry; duplicate labels resolve to the first match.
                string id = presentation.Languages.ElementAt(languages.IndexOf(action)).Id;
                bool success = await ViewModel.StartPresentation(id);
                if (success) {
                    await Navigation.PopAsync();
                }
            }
		}
	}
}
