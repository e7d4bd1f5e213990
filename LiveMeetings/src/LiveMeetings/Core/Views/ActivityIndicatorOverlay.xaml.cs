/*
 * A loading overlay whose bindable properties push their values into the controls declared in its
 * XAML. Changing IndicatorColor recolours the indicator. Changing ProgressText sets the label text
 * and shows the label only when the text has visible characters. On Android the constructor
 * shrinks the indicator to a fixed size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicatorOverlay : ContentView
    {
        /// <summary>
        /// The default is an empty string, and a change callback runs only when the value actually
        /// changes.
        /// </summary>
        public static readonly BindableProperty ProgressTextProperty = BindableProperty.Create("ProgressText", typeof(string), typeof(ActivityIndicatorOverlay), "", BindingMode.OneWay, null, OnProgressTextChanged);
        /// <summary>
        /// The indicator stays red until a colour is bound or set.
        /// </summary>
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create("IndicatorColor", typeof(Color), typeof(ActivityIndicatorOverlay), Color.Red, BindingMode.OneWay, null, OnColorChanged);

        public Color IndicatorColor
        {
            get => (Color)GetValue(IndicatorColorProperty);
            set
            {
                SetValue(IndicatorColorProperty, value);
                // CallerMemberName fills in "IndicatorColor" here.
                OnPropertyChanged();
            }
        }

        public ActivityIndicatorOverlay()
        {
            InitializeComponent();

            // This runs after InitializeComponent because ProgressDialog exists only once the XAML
            // is loaded.
            if (Device.RuntimePlatform == Device.Android)
            {
                ProgressDialog.HeightRequest = 30;
                ProgressDialog.WidthRequest = 30;
            }
        }

        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var overlay = (ActivityIndicatorOverlay)bindable;
            // Skips the update when the indicator is not there yet, so setting the colour cannot
            // throw at that point.
            if (overlay?.ProgressDialog != null)
            {
                overlay.ProgressDialog.Color = (Color)newValue;
            }
        }

        /// <summary>
        /// For example, "Loading" shows the label, while "" or "   " hides it.
        /// </summary>
        static void OnProgressTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ActivityIndicatorOverlay)bindable).ProgressText.Text = (string)newValue;
            ((ActivityIndicatorOverlay)bindable).ProgressText.IsVisible = !string.IsNullOrWhiteSpace((string)newValue);
        }
    }
}
