/*
 * Xamarin.Forms content page whose constructor just builds the layout declared in its XAML.
 */
using Com.BribeRa.LiveMeetings.Core.Extensions;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
        }
    }
}
