/*
 * Hosts the question-entry screen: the character count updates as the user types, Send is enabled
 * only for text longer than 10 characters, and sending passes the text to the view model and then
 * leaves the page. While the page is visible it listens for the questions-toggled message from the
 * meetings view model. If that message arrives while QuestionsShowing is true, the page closes
 * itself and shows a warning toast.
 */
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.ViewModels;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AskQuestionsPage : ContentPage
    {
        /// <summary>
        /// Also the binding context; its QuestionsShowing flag is true only between OnAppearing and
        /// OnDisappearing.
        /// </summary>
        AskQuestionViewModel ViewModel;

        public AskQuestionsPage(AskQuestionViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;

            BindingContext = ViewModel;

            // Wired once here rather than in OnAppearing, so repeated appearances don't stack
            // handlers.
            setupEditorField();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribe in OnDisappearing, so messages are handled only while
            // the page is visible.
            MessagingCenter.Subscribe<MeetingsPageViewModel>(this, Messages.QuestionsToggled, visibilityToggled);

            ViewModel.QuestionsShowing = true;
            QuestionEditor.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MeetingsPageViewModel>(this, Messages.QuestionsToggled);
            ViewModel.QuestionsShowing = false;
        }

        private void setupEditorField()
        {
            QuestionEditor.TextChanged += (sender, e) =>
            {
                if (QuestionEditor.Text != null)
                {
                    CharLimit.Text = string.Format(AppResources.CharacterLimitDynamic,
                   QuestionEditor.Text.Length);
                    // For example, 10 characters leaves Send disabled and 11 enables it.
                    SendButton.IsEnabled = (QuestionEditor.Text.Length > 10);
                }
                else
                {
                    // A null Text shows a count of 0.
                    CharLimit.Text = string.Format(AppResources.CharacterLimitDynamic, 0);
                    SendButton.IsEnabled = false;
                }
            };
        }

        private async void OnSendClicked(object sender, EventArgs args)
        {
            // Rejects whitespace-only text, which can still pass the length check that enables
            // Send.
            if (!string.IsNullOrWhiteSpace(QuestionEditor.Text))
            {
                ViewModel.SendQuestion(QuestionEditor.Text);
                // The toast is shown only after the pop completes.
                await Navigation.PopAsync();
                (DependencyService.Get<IToasterService>()).ShortAlert(AppResources.QuestionSent);
            }
        }

        private void visibilityToggled(object sender)
        {
            if (ViewModel.QuestionsShowing)
            {
                leave(sender);
            }
        }

        private void leave(object sender)
        {
            if (ViewModel.QuestionsShowing)
            {
                // Navigation and the toast run on the main thread, whichever thread delivers the
                // message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                    LiveMeetingsApp.ToastWarning(AppResources.QuestionToastTitle, AppResources.QuestionHostDisabledMessage);
                });
            }
        }
    }
}
