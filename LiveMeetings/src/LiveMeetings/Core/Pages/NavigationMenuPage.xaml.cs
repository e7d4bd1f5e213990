/*
 * Builds a navigation menu page from a view model created in its constructor, filling the name,
 * email and profile image, then selecting the first list item; other code reaches the list through
 * ListView and picks entries by position through SelectedItem.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.ViewModels;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationMenuPage : ContentPage
    {
        NavigationPageViewModel ViewModel;

        public ListView ListView
        {
            get { return MenuListView; }
        }

        public int SelectedItem
        {
            set
            {
                // Index 1 selects the second item; out-of-range indexes throw.
                MenuListView.SelectedItem = ViewModel.Items.ElementAt(value);
            }
        }

        public NavigationMenuPage()
        {
            InitializeComponent();
            ViewModel = new NavigationPageViewModel();

            BindingContext = ViewModel;
            LabelName.Text = ViewModel.Name;
            LabelEmail.Text = ViewModel.Email;


            string url = ViewModel.ProfileUrl;
            // Null, empty or whitespace URLs leave the image unset.
            if (!string.IsNullOrWhiteSpace(url))
            {
                ProfileImage.Source = url;
            }

            //Default Select First Item
            ListView.SelectedItem = ViewModel.Items.ElementAt(0);

        }
    }
}
