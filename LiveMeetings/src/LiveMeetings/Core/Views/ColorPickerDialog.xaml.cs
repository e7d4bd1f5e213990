/*
 * Wraps a color picker in a dialog whose positive button hands the picker's current color to
 * DoneAction and closes the dialog. SelectedColor only seeds the picker: it is copied in when it
 * changes and again each time the dialog is shown, but confirming a color does not write it back
 * to SelectedColor.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BribeRa.Mobile.ColorPicker.Control;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerDialog : global::BribeRa.Mobile.Views.CustomDialog
    {

        public readonly static BindableProperty SelectedColorProperty = BindableProperty.Create(
            nameof(SelectedColor),
            typeof(Color),
            typeof(ColorPickerDialog),
            defaultValue: Color.Blue,
            propertyChanged: OnSelectedColorChanged);

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Action<Color> DoneAction;

        public ColorPickerDialog()
        {
            InitializeComponent();

            PositiveClick += (sender, e) =>
            {
                DoneAction?.Invoke(ColorPicker.SelectedColor);
                DismissDialog();
            };

            // Re-seeds on every showing, since the Blue default raises no change callback and a
            // color left from an earlier unconfirmed pick would otherwise remain.
            Showing += (sender, e) =>
            {
                ColorPicker.SelectedColor = SelectedColor;
                ColorPicker.Redraw();
            };
        }

        private static void OnSelectedColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ColorPickerDialog dialog = (ColorPickerDialog)bindable;
            dialog.ColorPicker.SelectedColor = (Color)newValue;
        }
    }
}
