/*
 * Checks the colour picker control, plus the app's and the library's picker dialogs that host it.
 * The constructor calls Device.Start and waits for LoginPage, so every test runs with the app
 * already up. Each test sets colours on the picker found by name inside the dialog. It then clicks
 * the dialog's positive button through Device.Click and checks what DoneAction received and
 * whether the dialog is still visible.
 */
using System.Threading.Tasks;
using System;
using BribeRa.Mobile.ColorPicker.Control;
using Com.BribeRa.LiveMeetings.Core.Pages;
using Xamarin.Forms;
using Xunit;

namespace LiveMeetings.Tests
{
    public class ColorPickerTests
    {
        public ColorPickerTests()
        {
            Device.Start();
            Device.WaitFor<LoginPage>();
        }

        [Fact]
        public async Task PickerReportsEachColourSetAndRedrawsThroughItsRenderer()
        {
            var picker = new ColorPicker();
            Color reported = Color.Default;
            var redrawn = 0;
            picker.ColorChanged += (sender, e) => reported = e.Color;
            // Redraw is called once before RedrawAction is assigned. The count of 1 asserted below
            // therefore shows this call did nothing and did not fail.
            picker.Redraw();
            picker.RedrawAction = () => redrawn++;
            // By the assert below, the ColorChanged handler must have carried Red into reported.
            picker.SelectedColor = Color.Red;
            picker.Redraw();
            Assert.Equal(Color.Red, reported);
            Assert.Equal(1, redrawn);
        }

        [Fact]
        public async Task AppDialogShowsItsColourReportsThePickOnDoneAndClosesWithoutDoneAction()
        {
            var dialog = new Com.BribeRa.LiveMeetings.Core.Views.ColorPickerDialog { SelectedColor = Color.Green };
            var picker = dialog.FindByName<ColorPicker>("ColorPicker");
            picker.SelectedColor = Color.Yellow;
            // Showing the dialog pushes its own SelectedColor into the picker. The Yellow set just
            // before is therefore replaced by Green.
            dialog.ShowDialog();
            Assert.True(dialog.IsVisible);
            Assert.Equal(Color.Green, picker.SelectedColor);

            Color done = Color.Default;
            dialog.DoneAction = color => done = color;
            picker.SelectedColor = Color.Purple;
            Device.Click(dialog.PositiveButton);
            Assert.Equal(Color.Purple, done);
            Assert.False(dialog.IsVisible);

            // With no DoneAction, the positive button must still close the dialog rather than fail
            // on the null action.
            dialog.DoneAction = null;
            dialog.ShowDialog();
            Device.Click(dialog.PositiveButton);
            Assert.False(dialog.IsVisible);
        }

        [Fact]
        public async Task LibraryDialogReportsThePickOnDone()
        {
            // The library dialog follows the same path. Here the colour is only checked after
            // ShowDialog, and the pick is changed after showing.
            var dialog = new BribeRa.Mobile.ColorPicker.Dialog.ColorPickerDialog { SelectedColor = Color.Green };
            var picker = dialog.FindByName<ColorPicker>("ColorPicker");
            Color done = Color.Default;
            dialog.DoneAction = color => done = color;
            dialog.ShowDialog();
            Assert.Equal(Color.Green, picker.SelectedColor);
            picker.SelectedColor = Color.Orange;
            Device.Click(dialog.PositiveButton);
            Assert.Equal(Color.Orange, done);
            Assert.False(dialog.IsVisible);
        }
    }
}
