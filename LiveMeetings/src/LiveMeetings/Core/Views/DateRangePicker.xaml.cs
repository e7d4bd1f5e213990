/*
 * Shows a date-range dialog inside the page instead of a separate popup. ShowDialog records the
 * range it is given, sets both pickers' bounds and dates, and makes the view visible. The positive
 * button raises DateRangeChanged only when a picker's date differs from what ShowDialog recorded.
 * Both buttons hide the view. The two pickers' PropertyChanged handlers tie the end picker's
 * minimum to the start date and the start picker's maximum to the end date, so the start cannot
 * pass the end. The bindable text properties reach the label and buttons through static change
 * callbacks.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Views
{
    /// <summary>
    /// Carries the range the user confirmed; both values are read from the pickers' Date when the
    /// positive button is clicked.
    /// </summary>
    public class DateRangeEventArgs : EventArgs
    {
        public DateTime NewStartDate { get; set; }

        public DateTime NewEndDate { get; set; }
    }

    public partial class DateRangePicker : ContentView
    {
        /// <summary>
        /// Holds the range passed to the last ShowDialog call and is compared against the pickers
        /// on confirm. Before the first ShowDialog both are default(DateTime).
        /// </summary>
        private DateTime currentStartDate;
        private DateTime currentEndDate;

        /// <summary>
        /// Not raised when the negative button is clicked, nor when the positive button is clicked
        /// with both dates unchanged.
        /// </summary>
        public event DateRangeEventHandler DateRangeChanged;
        
        /// <summary>
        /// Gets or sets the max date property. This is a bindable property.
        /// </summary>
        public DateTime MaxDate
        {
            // Read only inside ShowDialog, since this property has no change callback; a new value
            // set while the dialog is open reaches the end picker at the next ShowDialog.
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the min date property. This is a bindable property.
        /// </summary>
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        /// <summary>
        /// Copied into PickerLabel by OnDialogTextChanged.
        /// </summary>
        public string DialogText
        {
            get { return (string)GetValue(DialogTextProperty); }
            set { SetValue(DialogTextProperty, value); }
        }

        public string PositiveText
        {
            get { return (string)GetValue(PositiveTextProperty); }
            set { SetValue(PositiveTextProperty, value); }
        }

        /// <summary>
        /// Besides the button caption, this decides at ShowDialog time whether the negative button
        /// is shown at all.
        /// </summary>
        public string NegativeText
        {
            get { return (string)GetValue(NegativeTextProperty); }
            set { SetValue(NegativeTextProperty, value); }
        }

        /// <summary>
        /// Identifies the DialogTextProperty.
        /// </summary>
        public static readonly BindableProperty DialogTextProperty = BindableProperty.Create(
            propertyName: nameof(DialogText),
            returnType: typeof(string),
            declaringType: typeof(DateRangePicker),
            defaultValue: "",
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnDialogTextChanged);

        /// <summary>
        /// Identifies the MaxDateProperty.
        /// </summary>
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(
            propertyName: nameof(MaxDate),
            returnType: typeof(DateTime),
            declaringType: typeof(DateRangePicker),
            defaultValue: new DateTime(2099, 12, 31));

        /// <summary>
        /// Identifies the MinDateProperty.
        /// </summary>
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(
            propertyName: nameof(MinDate),
            returnType: typeof(DateTime),
            declaringType: typeof(DateRangePicker),
            defaultValue: new DateTime(2010, 1, 1));

        public static readonly BindableProperty PositiveTextProperty =
            BindableProperty.Create(nameof(PositiveText), typeof(string), typeof(DateRangePicker), "",
                propertyChanged: OnPositiveTextChanged);

        public static readonly BindableProperty NegativeTextProperty =
            BindableProperty.Create(nameof(NegativeText), typeof(string), typeof(DateRangePicker), "",
                propertyChanged: OnNegativeTextChanged);

        public DateRangePicker()
        {
            InitializeComponent();

            // With no subscriber, nothing is raised but the view still hides. Example: shown with
            // 1 Mar to 10 Mar, and the end moved to 12 Mar, so the end comparison is nonzero and
            // the event carries 1 Mar and 12 Mar.
            ButtonPositive.Clicked += (sender, e) => {
                if (DateRangeChanged != null)
                {
                    if (currentStartDate.CompareTo(StartDatePicker.Date) != 0 || currentEndDate.CompareTo(EndDatePicker.Date) != 0)
                    {
                        DateRangeChanged(this, new DateRangeEventArgs{ NewStartDate = StartDatePicker.Date, NewEndDate = EndDatePicker.Date });
                    }
                }
                this.IsVisible = false;
            };
            
            ButtonNegative.Clicked += (sender, e) => {
                this.IsVisible = false;
            };

            // Keeps the end picker from offering dates before the chosen start.
            StartDatePicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == DatePicker.DateProperty.PropertyName)
                {
                    EndDatePicker.MinimumDate = StartDatePicker.Date;
                }
            };

            // The mirror rule: the start picker cannot go past the chosen end.
            EndDatePicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == DatePicker.DateProperty.PropertyName)
                {
                    StartDatePicker.MaximumDate = EndDatePicker.Date;
                }
            };
        }

        public void ShowDialog(DateTime start, DateTime end) {
            currentStartDate = start;
            currentEndDate = end;
            // The bounds are set before the dates, so a date is not clamped to a bound left from
            // the previous showing; setting each Date also fires the handlers above, which set the
            // other picker's bound to the same values.
            StartDatePicker.MinimumDate = MinDate;
            StartDatePicker.MaximumDate = end;
            EndDatePicker.MinimumDate = start;
            EndDatePicker.MaximumDate = MaxDate;
            StartDatePicker.Date = start;
            EndDatePicker.Date = end;
            // An empty or whitespace NegativeText hides the negative button, leaving the positive
            // button as the only way to close the view.
            ButtonNegative.IsVisible = !string.IsNullOrWhiteSpace(NegativeText);
            IsVisible = true;
        }

        /// <summary>
        /// The cast holds because the property is registered with this type as its declaring type.
        /// The callback only runs when the value changes, so the "" default is never pushed into
        /// the label unless a value is set.
        /// </summary>
        private static void OnDialogTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DateRangePicker)bindable).PickerLabel.Text = (string)newValue;
        }

        private static void OnPositiveTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DateRangePicker)bindable).ButtonPositive.Text = (string)newValue;
        }

        private static void OnNegativeTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DateRangePicker)bindable).ButtonNegative.Text = (string)newValue;
        }
    }
}
