/*
 * Wraps the color picker in a dialog whose SelectedColor defaults to blue. Each change to it is
 * copied into the picker, and it is copied again with a redraw when the dialog shows. The positive
 * button passes the picker's color to DoneAction and then dismisses.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BribeRa.Mobile.ColorPicker.Dialog {
	public partial class ColorPickerDialog : BribeRa.Mobile.Views.CustomDialog {
		public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create ("SelectedColor", typeof(Color), typeof(ColorPickerDialog), Color.Blue, BindingMode.TwoWay, null, OnSelectedColorChanged, null, null, null);

		static void OnSelectedColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var dlg = (ColorPickerDialog)bindable;

			dlg.ColorPicker.SelectedColor = (Color)newValue;
		}

		public Color SelectedColor {
			get { return (Color)GetValue (SelectedColorProperty); }
			set { SetValue (SelectedColorProperty, value);}
		}

		public ColorPickerDialog() {
			InitializeComponent ();

			this.PositiveClick += (object sender, EventArgs e) => {
				if(DoneAction != null) {
					// This reads the picker rather than the dialog's property, so DoneAction gets
					// the color chosen in the picker.
					DoneAction(this.ColorPicker.SelectedColor);
				}
				this.DismissDialog();
			};

			this.Showing += (object sender, EventArgs e) => {
				this.ColorPicker.SelectedColor = this.SelectedColor;
				this.ColorPicker.Redraw();
			};
		}
		public Action<Color> DoneAction;
	}
}
