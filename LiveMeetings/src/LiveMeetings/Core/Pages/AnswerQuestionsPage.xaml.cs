/*
 * Page that binds to an injected view model and shows one toolbar button mirroring
 * QuestionsVisible. Tapping it sends a visibility toggle through the view model, then rebuilds the
 * toolbar.
 */
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class AnswerQuestionsPage : ContentPage
    {
        private ViewModels.AnswerQuestionViewModel ViewModel { get; }

        public AnswerQuestionsPage(ViewModels.AnswerQuestionViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;
            setupToolbarItems();
        }

        private void setupToolbarItems()
        {
            // Clearing first makes each rebuild leave exactly one button instead of stacking a new
            // one on every tap.
            ToolbarItems.Clear();

            if (ViewModel.QuestionsVisible)
            {
                ToolbarItems.Add(new ToolbarItem(Core.Resources.AppResources.ChatEnable, "ic_visibility_white_24dp", () => {toggleQuestionVisibility();}, ToolbarItemOrder.Primary, 0));
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem(Core.Resources.AppResources.ChatDisable, "ic_visibility_off_white_24dp", () => {toggleQuestionVisibility();}, ToolbarItemOrder.Primary, 0));
            }
        }

        private void toggleQuestionVisibility()
        {
            ViewModel.SendVisibilityToggleEvent();            
            // Rebuilding reads QuestionsVisible again, so the button's text and icon change only
            // if that property has changed by now.
            setupToolbarItems();
        }

    }
}
