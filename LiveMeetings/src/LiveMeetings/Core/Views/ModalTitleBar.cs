/*
 * Three labels in one horizontal stack, driven by bindable properties whose change callbacks write
 * straight into the labels. The two events come from tap recognizers attached to the labels, so
 * the bar has no buttons of its own.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    /// <summary>
    /// The bar at the top of a page shown modally: Cancel on the left, the title, and Done on the
    /// right, which answers taps only while DoneEnabled.
    /// </summary>
    public class ModalTitleBar : ContentView
    {
        /// <summary>
        /// Change callbacks run only on a change, so the default "" leaves the title label at its
        /// own empty text.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(
            nameof(TitleText), typeof(string), typeof(ModalTitleBar), "",
            propertyChanged: (bindable, oldValue, newValue) => ((ModalTitleBar)bindable).title.Text = (string)newValue);

        /// <summary>
        /// The done label is created with AppResources.Done as well, because the callback does not
        /// fire for the default; the two must stay the same.
        /// </summary>
        public static readonly BindableProperty DoneTextProperty = BindableProperty.Create(
            nameof(DoneText), typeof(string), typeof(ModalTitleBar), AppResources.Done,
            propertyChanged: (bindable, oldValue, newValue) => ((ModalTitleBar)bindable).done.Text = (string)newValue);

        /// <summary>
        /// A disabled Done is only dimmed to 0.4 opacity; its taps still arrive, and the recognizer
        /// drops them by reading DoneEnabled.
        /// </summary>
        public static readonly BindableProperty DoneEnabledProperty = BindableProperty.Create(
            nameof(DoneEnabled), typeof(bool), typeof(ModalTitleBar), true,
            propertyChanged: (bindable, oldValue, newValue) => ((ModalTitleBar)bindable).done.Opacity = (bool)newValue ? 1 : 0.4);

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public string DoneText
        {
            get { return (string)GetValue(DoneTextProperty); }
            set { SetValue(DoneTextProperty, value); }
        }

        public bool DoneEnabled
        {
            get { return (bool)GetValue(DoneEnabledProperty); }
            set { SetValue(DoneEnabledProperty, value); }
        }

        public event EventHandler CancelTapped;

        public event EventHandler DoneTapped;

        /// <summary>
        /// CenterAndExpand lets the title take the free width, which pushes Cancel and Done to the
        /// two edges.
        /// </summary>
        private readonly Label title = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.White, FontAttributes = FontAttributes.Bold };
        private readonly Label cancel = new Label { Text = AppResources.Cancel, TextColor = Color.White };
        private readonly Label done = new Label { Text = AppResources.Done, TextColor = Color.White };

        public ModalTitleBar()
        {
            var cancelTap = new TapGestureRecognizer();
            // Subscribers receive the bar as sender, not the tapped label.
            cancelTap.Tapped += (sender, e) => CancelTapped?.Invoke(this, EventArgs.Empty);
            cancel.GestureRecognizers.Add(cancelTap);

            var doneTap = new TapGestureRecognizer();
            doneTap.Tapped += (sender, e) =>
            {
                if (DoneEnabled)
                {
                    DoneTapped?.Invoke(this, EventArgs.Empty);
                }
            };
            done.GestureRecognizers.Add(doneTap);

            // The colour is read once, at construction, from the theme current at that moment.
            BackgroundColor = Theme.ThemeHelper.Theme.PrimaryColor;
            Padding = new Thickness(16, 12);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { cancel, title, done }
            };
        }
    }
}
