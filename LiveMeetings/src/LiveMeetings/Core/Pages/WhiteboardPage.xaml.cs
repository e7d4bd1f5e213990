/*
 * Lets the user set the whiteboard pen's color, width and marker type (line, highlighter or
 * eraser), writing each choice straight into the shared view model passed to the constructor. The
 * constructor copies the view model's current values into the controls, then subscribes to picker
 * color changes. The checkbox handlers and the tap handlers both keep the three marker checkboxes
 * consistent with the view model's marker. Clearing the whiteboard also pops this page off the
 * navigation stack.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.ViewModels;
using BribeRa.Mobile.ColorPicker.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhiteboardPage : ContentPage
    {
        private MeetingsPageViewModel ViewModel;

        public WhiteboardPage(MeetingsPageViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;

            // Preview and picker are both seeded from the view model, so they agree before the
            // user picks any color.
            ColorPreview.Color = ViewModel.WhiteboardColor;

            ColorPicker.SelectedColor = ViewModel.WhiteboardColor;

            LineWidth.Value = ViewModel.WhiteboardPenWidth;

            // Only on iOS is the picker given a fixed 300 by 300 size; other platforms keep the
            // size laid out in XAML.
            if("iOS".Equals(Device.RuntimePlatform))
            {
                ColorPicker.HeightRequest = 300;
                ColorPicker.WidthRequest = 300;
            }

            // Each picked color updates the preview swatch and the view model together, so the two
            // stay in sync.
            ColorPicker.ColorChanged += delegate (Object sender, ColorPickerEventArgs args)
                {
                    ColorPreview.Color = args.Color;
                    ViewModel.WhiteboardColor = args.Color;
                };

            // Only Highlighter and Eraser adjust the checkboxes here; for Line, the checkbox
            // states are left as the XAML declares them.
            if (MarkerType.Highlighter.Equals(ViewModel.WhiteboardMarker))
            {
                MarkerCheckbox.IsChecked = false;
                HighlighterCheckbox.IsChecked = true;
                EraserCheckbox.IsChecked = false;
            }

            if (MarkerType.Eraser.Equals(ViewModel.WhiteboardMarker))
            {
                MarkerCheckbox.IsChecked = false;
                HighlighterCheckbox.IsChecked = false;
                EraserCheckbox.IsChecked = true;
            }
            
            // An empty title makes the back button on the next pushed page show no text.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        void OnThicknessChanged(object sender, ValueChangedEventArgs args)
        {
            // The slider gives a double, rounded to the nearest int; Math.Round defaults to
            // banker's rounding, so 3.6 gives 4 but 2.5 gives 2.
            ViewModel.WhiteboardPenWidth = (int)Math.Round(args.NewValue);
        }

        /// <summary>
        /// The three checkboxes act as radio buttons: unchecking the active one re-checks it, so
        /// exactly one marker stays selected. The marker is chosen before the other two are
        /// cleared, so their handlers, re-entered by the clearing, leave them unchecked.
        /// </summary>
        void OnMarkerClicked(object sender, CheckedChangedEventArgs args)
        {
            if(MarkerCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Line;
                HighlighterCheckbox.IsChecked = false;
                EraserCheckbox.IsChecked = false;
            } 
            else if (ViewModel.WhiteboardMarker == MarkerType.Line) 
            {
                MarkerCheckbox.IsChecked = true;
            }
        }
        

        /// <summary>
        /// Same radio-button pattern as OnMarkerClicked, applied to the highlighter.
        /// </summary>
        void OnHighlighterClicked(object sender, CheckedChangedEventArgs args)
        {
            if(HighlighterCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Highlighter;
                MarkerCheckbox.IsChecked = false;
                EraserCheckbox.IsChecked = false;
            } 
            else if (ViewModel.WhiteboardMarker == MarkerType.Highlighter) 
            {
                HighlighterCheckbox.IsChecked = true;
            }
        }

        void OnEraserClicked(object sender, CheckedChangedEventArgs args)
        {
            if(EraserCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Eraser;
                MarkerCheckbox.IsChecked = false;
                HighlighterCheckbox.IsChecked = false;
            } 
            else if (ViewModel.WhiteboardMarker == MarkerType.Eraser) 
            {
                EraserCheckbox.IsChecked = true;
            }
        }

        /// <summary>
        /// A tap selects its marker only if it is unchecked, and tapping the active marker does
        /// nothing. The view model is updated before any checkbox changes.
        /// </summary>
        void OnMarkerTapped(object sender, EventArgs args)
        {
            if(!MarkerCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Line;
                // This branch runs only when the box is unchecked, so the toggle always sets it to
                // true.
                MarkerCheckbox.IsChecked = !MarkerCheckbox.IsChecked;
                HighlighterCheckbox.IsChecked = false;
                EraserCheckbox.IsChecked = false;
            }
        }
        

        void OnHighlighterTapped(object sender, EventArgs args)
        {
            if(!HighlighterCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Highlighter;
                MarkerCheckbox.IsChecked = false;
                HighlighterCheckbox.IsChecked = !HighlighterCheckbox.IsChecked;
                EraserCheckbox.IsChecked = false;
            }
        }

        void OnEraserTapped(object sender, EventArgs args)
        {
            if(!EraserCheckbox.IsChecked)
            {
                ViewModel.WhiteboardMarker = MarkerType.Eraser;
                MarkerCheckbox.IsChecked = false;
                HighlighterCheckbox.IsChecked = false;
                EraserCheckbox.IsChecked = !EraserCheckbox.IsChecked;
            }
        }

        void OnClearClicked(object sender, EventArgs args)
        {
            // The whiteboard is cleared first, and then the page returns to the previous one in
            // the navigation stack.
            ViewModel.ClearWhiteboard();
            
            Navigation.PopAsync();
        }
    }
}
