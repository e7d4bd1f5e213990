/*
 * Lets a member request a password reset. The constructor binds a view model built from the given
 * member id, hides the navigation bar, and enables the send button only while the member id entry
 * holds non-whitespace text. Sending awaits the view model, shows a confirmation, then pops the
 * page.
 */
namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    using Com.BribeRa.LiveMeetings.Core.Resources;
    using Com.BribeRa.LiveMeetings.Core.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        private ResetPasswordPageViewModel ViewModel;

        public ResetPasswordPage(string memberId)
        {
            this.InitializeComponent();
            this.ViewModel = new ResetPasswordPageViewModel(memberId);
            this.BindingContext = this.ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);

            this.MemberIdEntry.TextChanged += (sender, e) =>
            {
                this.toggleSendButton();
            };

            // Text set by binding before the handler was attached raised no handled event, so the
            // initial button state is set here.
            this.toggleSendButton();
        }

        private async void OnSendPasswordClicked(object sender, System.EventArgs args)
        {
            // If this throws, no confirmation is shown and the page stays open.
            await this.ViewModel.SendPassword();
            await LiveMeetingsApp.Message(AppResources.PasswordSent);
            await this.Navigation.PopAsync();
        }

        private void OnBackToLoginClicked(object sender, System.EventArgs args)
        {
            this.Navigation.PopAsync();
        }

        private void toggleSendButton() 
        {
            // Null, empty or whitespace-only text such as "  " disables the button.
            this.SendPasswordButton.IsEnabled = !string.IsNullOrWhiteSpace(this.MemberIdEntry.Text);
        }
    }
}
