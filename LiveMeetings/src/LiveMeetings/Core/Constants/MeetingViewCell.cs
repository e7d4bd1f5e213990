/*
 * Builds one row of a Xamarin.Forms meeting list. The left side shows a bold name, an optional
 * description and the start time; the right side shows a lock icon and a Launch button. All of
 * these are bound by property name to a MeetingLookup binding context. The four handlers come from
 * the list's owner: Launch is wired once in the constructor, while the invite, edit and delete
 * context-menu items are rebuilt whenever the cell receives a new meeting, because list cells are
 * reused for different rows.
 */
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Extensions;
using Com.BribeRa.LiveMeetings.Core.Models;
using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Constants
{
    public class MeetingViewCell : ViewCell
    {
        Label MeetingName;
        Label MeetingDescription;
        Label MeetingStartTime;
        ThemeImage LockImage;
        Button LaunchButton;

        /// <summary>
        /// Kept in fields because OnBindingContextChanged attaches them to new MenuItems each time
        /// the bound meeting changes.
        /// </summary>
        EventHandler DeleteHandler;
        EventHandler EditHandler;
        EventHandler InviteHandler;
        EventHandler LaunchMeetingHandler;

        public MeetingViewCell(EventHandler inviteHandler, EventHandler editHandler, EventHandler deleteHandler, EventHandler launchMeetingHandler)
        {
            DeleteHandler = deleteHandler;
            EditHandler = editHandler;
            InviteHandler = inviteHandler;
            LaunchMeetingHandler = launchMeetingHandler;

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 8, 16, 8),
                Orientation = StackOrientation.Horizontal
            };


            var textLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 4,
            };

            MeetingName = new Label();
            // Bindings use nameof, so renaming a MeetingLookup property breaks the build instead
            // of silently showing nothing.
            MeetingName.SetBinding(Label.TextProperty, nameof(MeetingLookup.Name));
            MeetingName.FontAttributes = FontAttributes.Bold;
            MeetingName.FontSize = 20;

            MeetingDescription = new Label();
            MeetingDescription.SetBinding(Label.TextProperty, nameof(MeetingLookup.Description));
            // The description row collapses when ShowDescription is false.
            MeetingDescription.SetBinding(VisualElement.IsVisibleProperty, nameof(MeetingLookup.ShowDescription));

            MeetingStartTime = new Label();
            MeetingStartTime.SetBinding(Label.TextProperty, nameof(MeetingLookup.MeetingStartTime));

            textLayout.Children.Add(MeetingName);
            textLayout.Children.Add(MeetingDescription);
            textLayout.Children.Add(MeetingStartTime);

            var rightLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            LockImage = new ThemeImage
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_lock_outline_black_24dp",
            };
            // The lock icon shows only for private meetings.
            LockImage.SetBinding(VisualElement.IsVisibleProperty, nameof(MeetingLookup.PrivateMeeting));


            LaunchButton = new Button
            {
                Padding = 8D,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = Resources.AppResources.Launch,
            };
            // Binding to "." sets the parameter to the whole MeetingLookup, so the shared handler
            // can tell which meeting was clicked from the sender's CommandParameter.
            LaunchButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            LaunchButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MeetingLookup.MeetingCanLaunch));
            LaunchButton.Clicked += LaunchMeetingHandler;

            rightLayout.Children.Add(LockImage);
            rightLayout.Children.Add(LaunchButton);

            mainLayout.Children.Add(textLayout);
            mainLayout.Children.Add(rightLayout);
            View = mainLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A direct cast: a binding context of another type throws InvalidCastException instead
            // of giving null.
            var meeting = (MeetingLookup)BindingContext;

            if (meeting != null)
            {
                // Clearing first keeps a reused cell from piling up menu items from earlier rows;
                // with a null context the previous items stay as they are.
                ContextActions.Clear();
            }

            if (meeting != null)
            {
                // Invite and Edit appear only for launchable meetings, while Delete is always
                // added; a meeting with MeetingCanLaunch false gets a menu holding just Delete.
                if (meeting.MeetingCanLaunch)
                {
                    var inviteAction = new MenuItem
                    {
                        Text = Resources.AppResources.Invite,
                        IconImageSource = "ic_email_white_24dp",
                        IsDestructive = false
                    };
                    inviteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    inviteAction.Clicked += InviteHandler;
                    ContextActions.Add(inviteAction);

                    var editAction = new MenuItem
                    {
                        Text = Resources.AppResources.Edit,
                        IconImageSource = "ic_edit_white_24dp",
                        IsDestructive = false
                    };
                    editAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    editAction.Clicked += EditHandler;
                    ContextActions.Add(editAction);
                }

                var deleteAction = new MenuItem
                {
                    Text = Resources.AppResources.Delete,
                    IconImageSource = "ic_delete_white_24dp",
                    IsDestructive = true
                };
                deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                deleteAction.Clicked += DeleteHandler;
                ContextActions.Add(deleteAction);
            }
        }
    }
}
