using System;
using Xamarin.Forms;

namespace BribeRa.Mobile.Views
{
    /// <summary>
    /// A page overlay that shows DialogContent in a white box above a Cancel and a Done button.
    /// It starts hidden; ShowDialog shows it and DismissDialog hides it again.
    /// </summary>
    [ContentProperty(nameof(DialogContent))]
    public class CustomDialog : ContentView
    {
        public static readonly BindableProperty DialogContentProperty = BindableProperty.Create(
            nameof(DialogContent),
            typeof(View),
            typeof(CustomDialog),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomDialog)bindable).dialogContent.Content = (View)newValue);

        public View DialogContent
        {
            get { return (View)GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        /// <summary>
        /// Raised by Done; the dialog stays open until a handler dismisses it.
        /// </summary>
        public event EventHandler PositiveClick;

        /// <summary>
        /// Raised by ShowDialog before the dialog becomes visible.
        /// </summary>
        public event EventHandler Showing;

        private readonly ContentView dialogContent = new ContentView();

        public Button PositiveButton { get; } = new Button { Text = "Done", HorizontalOptions = LayoutOptions.FillAndExpand };

        public Button NegativeButton { get; } = new Button { Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand };

        public CustomDialog()
        {
            IsVisible = false;
            PositiveButton.Clicked += (sender, e) => PositiveClick?.Invoke(this, EventArgs.Empty);
            NegativeButton.Clicked += (sender, e) => DismissDialog();
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = 20,
                Children =
                {
                    dialogContent,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { NegativeButton, PositiveButton }
                    }
                }
            };
        }

        public void ShowDialog()
        {
            Showing?.Invoke(this, EventArgs.Empty);
            IsVisible = true;
        }

        public void DismissDialog()
        {
            IsVisible = false;
        }
    }
}
