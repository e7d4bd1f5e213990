/*
 * A Button subclass that picks its background by platform when constructed: transparent on Android
 * and white everywhere else. It also exposes a bindable IsDestructive flag, false by default,
 * which this class does not read itself.
 */
using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    public class DialogButton : Button
    {
        public bool IsDestructive
        {
            get { return (bool)GetValue(IsDestructiveProperty); }
            set { SetValue(IsDestructiveProperty, value); }
        }

        public static readonly BindableProperty IsDestructiveProperty =
            BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(DialogButton), false);

        public DialogButton()
        {
            if (Device.Android.Equals(Device.RuntimePlatform))
            {
                this.BackgroundColor = Color.Transparent;
            }
            else {
                this.BackgroundColor = Color.White;
            }
        }
    }
}
