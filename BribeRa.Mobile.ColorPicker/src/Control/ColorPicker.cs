/*
 * Holds a Xamarin.Forms view's selected color as a two-way bindable property that defaults to
 * black. Redraw runs RedrawAction if one is assigned and does nothing otherwise.
 */
using System;

using Xamarin.Forms;

namespace BribeRa.Mobile.ColorPicker.Control {
	public class ColorPickerEventArgs : EventArgs {
		public Color Color { get; set; }
	}

	public class ColorPicker : View {
		public event EventHandler<ColorPickerEventArgs> ColorChanged;

		public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create<ColorPicker, Color>(p => p.SelectedColor, Color.Black, BindingMode.TwoWay);

		public Color SelectedColor {
			get { return (Color) GetValue(SelectedColorProperty);  }
			set {
				// ColorChanged fires only through this setter, so a value that a binding writes
				// directly with SetValue raises no event.
				SetValue(SelectedColorProperty, value);
				if (ColorChanged != null) {
					this.ColorChanged(this, new ColorPickerEventArgs {
						Color = value
					});
				}
			}
		}

		public Action RedrawAction;

		public void Redraw() {
			if (this.RedrawAction != null) {
				this.RedrawAction ();
			}
		}
	}
}
