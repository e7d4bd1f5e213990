/*
 * Lets the user create a new meeting or edit an existing one. The constructor builds the view
 * model from the optional meeting, binds it, wires change handlers and fills the recurrence
 * picker. Each handled edit runs validate, which shows a single Create or Update toolbar item only
 * while the name is non-blank. Saving copies the picked recurrence into the model and awaits the
 * view model's save. On error it shows the message; on success it raises MeetingChanged and leaves
 * the page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Views;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.ViewModels;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMeetingPage : ContentPage
    {
        /// <summary>
        /// Raised only after a successful save, just before the page is popped.
        /// </summary>
        public event MeetingChangeEventHandler MeetingChanged;

        AddMeetingPageViewModel ViewModel;

        /// <summary>
        /// Chooses the Update label over Create for the toolbar item.
        /// </summary>
        bool updateMeeting = false;

        /// <summary>
        /// A null meeting means a new meeting is being created. The constructor never calls
        /// validate, so the save item appears only once one of the handlers below fires.
        /// </summary>
        public AddMeetingPage(MeetingLookup meeting = null)
        {
            InitializeComponent();

            ViewModel = new AddMeetingPageViewModel(meeting);

            BindingContext = ViewModel;

            setupEntries();
            setupRecurrence();

            if (meeting != null)
            {
                this.Title = AppResources.UpdateMeeting;
                updateMeeting = true;
            }
        }

        void setupEntries()
        {
            MeetingName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            MeetingName.TextChanged += (sender, e) =>
            {
                validate();
            };

            MeetingDesc.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            MeetingDesc.TextChanged += (sender, e) =>
            {
                validate();
            };

            // Dates before today cannot be picked for the meeting.
            MeetingDate.MinimumDate = DateTime.Today;

            MeetingDate.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == DatePicker.DateProperty.PropertyName)
                {
                    // Keeps the recurrence end from falling before the meeting date: moving the
                    // meeting to the 10th while the end is the 5th sets the end, and its minimum,
                    // to the 10th.
                    if (RecurrenceEndDate.Date < MeetingDate.Date)
                    {
                        RecurrenceEndDate.Date = MeetingDate.Date;
                        RecurrenceEndDate.MinimumDate = MeetingDate.Date;
                    }

                    validate();
                }
            };

            MeetingTime.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    validate();
                }
            };

            PrivateMeeting.Toggled += (object sender, ToggledEventArgs e) =>
            {
                validate();
            };
        }

        void setupRecurrence()
        {
            foreach (string item in ViewModel.RecurrenceTypes)
            {
                RecurrenceType.Items.Add(item);
            }
            // Picks the first recurrence type so saveMeeting's ElementAt lookup has a valid index.
            RecurrenceType.SelectedIndex = 0;

            // The default end is one month after the view model's start date, and it cannot go
            // earlier than that start date.
            RecurrenceEndDate.Date = ViewModel.MeetingStartDate.AddMonths(1);
            RecurrenceEndDate.MinimumDate = ViewModel.MeetingStartDate;
        }

        void validate()
        {
            // Only the name decides validity; the date, time and privacy handlers call this just
            // to refresh the toolbar.
            setupToolbarItems(!string.IsNullOrWhiteSpace(this.MeetingName.Text));
        }

        void OnRecurringMeetingTapped(object sender, EventArgs args)
        {
            RecurringMeeting.IsToggled = !RecurringMeeting.IsToggled;
        }

        void OnPrivateMeetingTapped(object sender, EventArgs args)
        {
            PrivateMeeting.IsToggled = !PrivateMeeting.IsToggled;
        }

        void setupToolbarItems(bool show)
        {
            if (show)
            {
                // The count check stops repeated validations from adding duplicate save items.
                if (ToolbarItems.Count == 0)
                {
                    if (updateMeeting)
                    {
                        this.ToolbarItems.Add(new ToolbarItem(AppResources.Update, "ic_done_white_24dp", () =>
                        {
                            this.saveMeeting();
                        }, ToolbarItemOrder.Primary));
                    }
                    else
                    {
                        this.ToolbarItems.Add(new ToolbarItem(AppResources.Create, "ic_done_white_24dp", () =>
                        {
                            this.saveMeeting();
                        }, ToolbarItemOrder.Primary));
                    }
                }
            }
            else
            {
                ToolbarItems.Clear();
            }
        }

        async Task saveMeeting()
        {
            // Relies on the picker items being added in the same order as RecurrenceTypes.
            ViewModel.Meeting.RecurrenceFrequency = this.ViewModel.RecurrenceTypes.ElementAt(this.RecurrenceType.SelectedIndex);

            var response = await ViewModel.SaveMeeting();

            if (response.IsError)
            {
                LiveMeetingsApp.Error(response.Message);
            }
            else
            {
                if (MeetingChanged != null)
                {
                    MeetingChanged(this, new EventArgs());
                }

                // The pop is not awaited.
                Navigation.PopAsync();
            }
        }
    }
}
