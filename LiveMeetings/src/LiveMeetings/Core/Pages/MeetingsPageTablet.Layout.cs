/*
 * Moves the page's six overlay panels around the page grid each time the page gets a new size, and
 * builds the chat message cells in code. OnSizeAllocated reads DeviceOrientation from the base
 * page and the height-to-width ratio. It then gives every panel the same row, span, column and
 * width for that case, so each pass fully overwrites the last one. CreateMessageCell binds each
 * cell to a message's IsMe, Sender and Text values. FindConverter supplies the colour converter
 * for that binding.
 */
using BribeRa.Mobile.Helpers.Pages;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.LiveMeetings.Core.Models;
using Xamarin.Forms;
using Polly;
using Xamarin.Essentials;
using FFImageLoading;
using Com.BribeRa.LiveMeetings.Core.ValueConverters;
using Com.BribeRa.LiveMeetings.Core.Extensions;

using BribeRa.Mobile.ColorPicker.Control;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Image = Com.BribeRa.LiveMeetings.Core.Controls.ThemeImage;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
	{
        /// <summary>
        /// Each branch sets all six panels, so no placement from an earlier size can survive a
        /// later pass. HeightRequest is -1 in all four cases, so height always comes from the grid
        /// rows. If DeviceOrientation matches neither case, the switch does nothing and the panels
        /// keep their last placement.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base handler runs before the orientation is read below, so the base class gets
            // this size before the layout is chosen.
            base.OnSizeAllocated(width, height);

            // The 0.8 cut-off sorts near-square and tall sizes from wide ones. For 1024x768 the
            // ratio is 768/1024 = 0.75, which is wide. For 1000x900 it is 0.9, which counts as
            // mobile. In portrait, 768x1024 gives 1.33, so almost every portrait size takes the
            // mobile branch. A zero width gives an infinite ratio (true) for a positive height,
            // and NaN for 0/0, which compares false.
            bool IsMobileLayout = (height / width) >= 0.8;

            switch (DeviceOrientation)
            {
                // Landscape has two arrangements, chosen by the ratio above.
                case PageOrientation.Landscape:
                    if (IsMobileLayout)
                    {
                        // On a near-square landscape screen each panel starts at row 1 and spans
                        // rows 1–2 and both columns. Its fixed 360 width keeps it from stretching
                        // across the full width. All six panels share this cell, so the one that
                        // shows is decided by visibility set elsewhere.
                        Grid.SetRow(ChatFrame, 1);
                        Grid.SetRowSpan(ChatFrame, 2);
                        Grid.SetColumn(ChatFrame, 0);
                        Grid.SetColumnSpan(ChatFrame, 2);
                        // Setting 360 here is undone by the -1 in the wide branch. Any new panel
                        // added here needs the matching reset there, or a width from this case
                        // would stick after a resize.
                        ChatFrame.WidthRequest = 360;
                        ChatFrame.HeightRequest = -1;

                        Grid.SetRow(ParticipantsFrame, 1);
                        Grid.SetRowSpan(ParticipantsFrame, 2);
                        Grid.SetColumn(ParticipantsFrame, 0);
                        Grid.SetColumnSpan(ParticipantsFrame, 2);
                        ParticipantsFrame.WidthRequest = 360;
                        ParticipantsFrame.HeightRequest = -1;

                        Grid.SetRow(PresentationListFrame, 1);
                        Grid.SetRowSpan(PresentationListFrame, 2);
                        Grid.SetColumn(PresentationListFrame, 0);
                        Grid.SetColumnSpan(PresentationListFrame, 2);
                        PresentationListFrame.WidthRequest = 360;
                        PresentationListFrame.HeightRequest = -1;

                        Grid.SetRow(WhiteboardPaletteFrame, 1);
                        Grid.SetRowSpan(WhiteboardPaletteFrame, 2);
                        Grid.SetColumn(WhiteboardPaletteFrame, 0);
                        Grid.SetColumnSpan(WhiteboardPaletteFrame, 2);
                        WhiteboardPaletteFrame.WidthRequest = 360;
                        WhiteboardPaletteFrame.HeightRequest = -1;

                        Grid.SetRow(QuestionsFrame, 1);
                        Grid.SetRowSpan(QuestionsFrame, 2);
                        Grid.SetColumn(QuestionsFrame, 0);
                        Grid.SetColumnSpan(QuestionsFrame, 2);
                        QuestionsFrame.WidthRequest = 360;
                        QuestionsFrame.HeightRequest = -1;

                        Grid.SetRow(InvitePeopleFrame, 1);
                        Grid.SetRowSpan(InvitePeopleFrame, 2);
                        Grid.SetColumn(InvitePeopleFrame, 0);
                        Grid.SetColumnSpan(InvitePeopleFrame, 2);
                        InvitePeopleFrame.WidthRequest = 360;
                        InvitePeopleFrame.HeightRequest = -1;
                    }
                    else
                    {

                        // A wide landscape screen gets the panels in the side column (column 1) of
                        // row 0, beside the presentation, so the videos and buttons below stay
                        // uncovered. The width is reset to -1 so the column decides it, which
                        // undoes the 360 set in the near-square case.
                        Grid.SetRow(ChatFrame, 0);
                        Grid.SetRowSpan(ChatFrame, 1);
                        Grid.SetColumn(ChatFrame, 1);
                        Grid.SetColumnSpan(ChatFrame, 1);
                        ChatFrame.WidthRequest = -1;
                        ChatFrame.HeightRequest = -1;

                        Grid.SetRow(ParticipantsFrame, 0);
                        Grid.SetRowSpan(ParticipantsFrame, 1);
                        Grid.SetColumn(ParticipantsFrame, 1);
                        Grid.SetColumnSpan(ParticipantsFrame, 1);
                        ParticipantsFrame.WidthRequest = -1;
                        ParticipantsFrame.HeightRequest = -1;

                        Grid.SetRow(PresentationListFrame, 0);
                        Grid.SetRowSpan(PresentationListFrame, 1);
                        Grid.SetColumn(PresentationListFrame, 1);
                        Grid.SetColumnSpan(PresentationListFrame, 1);
                        PresentationListFrame.WidthRequest = -1;
                        PresentationListFrame.HeightRequest = -1;

                        Grid.SetRow(WhiteboardPaletteFrame, 0);
                        Grid.SetRowSpan(WhiteboardPaletteFrame, 1);
                        Grid.SetColumn(WhiteboardPaletteFrame, 1);
                        Grid.SetColumnSpan(WhiteboardPaletteFrame, 1);
                        WhiteboardPaletteFrame.WidthRequest = -1;
                        WhiteboardPaletteFrame.HeightRequest = -1;

                        Grid.SetRow(QuestionsFrame, 0);
                        Grid.SetRowSpan(QuestionsFrame, 1);
                        Grid.SetColumn(QuestionsFrame, 1);
                        Grid.SetColumnSpan(QuestionsFrame, 1);
                        QuestionsFrame.WidthRequest = -1;
                        QuestionsFrame.HeightRequest = -1;

                        Grid.SetRow(InvitePeopleFrame, 0);
                        Grid.SetRowSpan(InvitePeopleFrame, 1);
                        Grid.SetColumn(InvitePeopleFrame, 1);
                        Grid.SetColumnSpan(InvitePeopleFrame, 1);
                        InvitePeopleFrame.WidthRequest = -1;
                        InvitePeopleFrame.HeightRequest = -1;
                    }
                    break;

                // Portrait uses the same ratio test, but the widths differ from landscape: full
                // width in the mobile case and 320 in the other.
                case PageOrientation.Portrait:
                    if (IsMobileLayout)
                    {
                        // In portrait mobile each panel starts at row 0 and spans rows 0–2 and
                        // both columns. With a width of -1 it fills the whole grid as a full-page
                        // overlay. This also clears the 360 or 320 left by the other cases.
                        Grid.SetRow(ChatFrame, 0);
                        Grid.SetRowSpan(ChatFrame, 3);
                        Grid.SetColumn(ChatFrame, 0);
                        Grid.SetColumnSpan(ChatFrame, 2);
                        ChatFrame.WidthRequest = -1;
                        ChatFrame.HeightRequest = -1;

                        Grid.SetRow(ParticipantsFrame, 0);
                        Grid.SetRowSpan(ParticipantsFrame, 3);
                        Grid.SetColumn(ParticipantsFrame, 0);
                        Grid.SetColumnSpan(ParticipantsFrame, 2);
                        ParticipantsFrame.WidthRequest = -1;
                        ParticipantsFrame.HeightRequest = -1;

                        Grid.SetRow(PresentationListFrame, 0);
                        Grid.SetRowSpan(PresentationListFrame, 3);
                        Grid.SetColumn(PresentationListFrame, 0);
                        Grid.SetColumnSpan(PresentationListFrame, 2);
                        PresentationListFrame.WidthRequest = -1;
                        PresentationListFrame.HeightRequest = -1;

                        Grid.SetRow(WhiteboardPaletteFrame, 0);
                        Grid.SetRowSpan(WhiteboardPaletteFrame, 3);
                        Grid.SetColumn(WhiteboardPaletteFrame, 0);
                        Grid.SetColumnSpan(WhiteboardPaletteFrame, 2);
                        WhiteboardPaletteFrame.WidthRequest = -1;
                        WhiteboardPaletteFrame.HeightRequest = -1;

                        Grid.SetRow(QuestionsFrame, 0);
                        Grid.SetRowSpan(QuestionsFrame, 3);
                        Grid.SetColumn(QuestionsFrame, 0);
                        Grid.SetColumnSpan(QuestionsFrame, 2);
                        QuestionsFrame.WidthRequest = -1;
                        QuestionsFrame.HeightRequest = -1;

                        Grid.SetRow(InvitePeopleFrame, 0);
                        Grid.SetRowSpan(InvitePeopleFrame, 3);
                        Grid.SetColumn(InvitePeopleFrame, 0);
                        Grid.SetColumnSpan(InvitePeopleFrame, 2);
                        InvitePeopleFrame.WidthRequest = -1;
                        InvitePeopleFrame.HeightRequest = -1;
                    }
                    else
                    {
                        // This branch runs only when the page reports portrait while height/width
                        // is below 0.8, that is when width is clearly greater than height. Panels
                        // then take rows 1–2 across both columns, like the landscape near-square
                        // case but 320 wide.
                        Grid.SetRow(ChatFrame, 1);
                        Grid.SetRowSpan(ChatFrame, 2);
                        Grid.SetColumn(ChatFrame, 0);
                        Grid.SetColumnSpan(ChatFrame, 2);
                        ChatFrame.WidthRequest = 320;
                        ChatFrame.HeightRequest = -1;

                        Grid.SetRow(ParticipantsFrame, 1);
                        Grid.SetRowSpan(ParticipantsFrame, 2);
                        Grid.SetColumn(ParticipantsFrame, 0);
                        Grid.SetColumnSpan(ParticipantsFrame, 2);
                        ParticipantsFrame.WidthRequest = 320;
                        ParticipantsFrame.HeightRequest = -1;

                        Grid.SetRow(PresentationListFrame, 1);
                        Grid.SetRowSpan(PresentationListFrame, 2);
                        Grid.SetColumn(PresentationListFrame, 0);
                        Grid.SetColumnSpan(PresentationListFrame, 2);
                        PresentationListFrame.WidthRequest = 320;
                        PresentationListFrame.HeightRequest = -1;

                        Grid.SetRow(WhiteboardPaletteFrame, 1);
                        Grid.SetRowSpan(WhiteboardPaletteFrame, 2);
                        Grid.SetColumn(WhiteboardPaletteFrame, 0);
                        Grid.SetColumnSpan(WhiteboardPaletteFrame, 2);
                        WhiteboardPaletteFrame.WidthRequest = 320;
                        WhiteboardPaletteFrame.HeightRequest = -1;

                        Grid.SetRow(QuestionsFrame, 1);
                        Grid.SetRowSpan(QuestionsFrame, 2);
                        Grid.SetColumn(QuestionsFrame, 0);
                        Grid.SetColumnSpan(QuestionsFrame, 2);
                        QuestionsFrame.WidthRequest = 320;
                        QuestionsFrame.HeightRequest = -1;

                        Grid.SetRow(InvitePeopleFrame, 1);
                        Grid.SetRowSpan(InvitePeopleFrame, 2);
                        Grid.SetColumn(InvitePeopleFrame, 0);
                        Grid.SetColumnSpan(InvitePeopleFrame, 2);
                        InvitePeopleFrame.WidthRequest = 320;
                        InvitePeopleFrame.HeightRequest = -1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds one chat row whose bindings resolve against the message object that the list sets
        /// as the cell's binding context. The tree is a vertical stack carrying the background
        /// colour, holding a horizontal row with the sender label first and the message text
        /// second. A Grid wraps that tree as the cell's view.
        /// </summary>
        private ViewCell CreateMessageCell()
        {
            var messageLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0)
            };
            // The background follows the IsMe value through the converter stored under
            // "MessageColor". FindConverter looks it up once per created cell, so a converter
            // added after the page has built its cells is not picked up by those cells.
            messageLayout.SetBinding(BackgroundColorProperty, new Binding("IsMe", converter: FindConverter("MessageColor")));

            var rowLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Padding = new Thickness(8)
            };

            // The sender label has no expand option, so it takes only its text width. The text
            // stack beside it expands to fill the rest of the row.
            var senderLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start
            };
            senderLabel.SetBinding(Label.TextProperty, "Sender");
            rowLayout.Children.Add(senderLabel);

            // The 10 left padding adds to the row's Spacing of 8. The message text therefore
            // starts 18 units after the sender name.
            var textLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 0, 0)
            };

            // FillAndExpand lets the text label take the width left after the sender name, so long
            // messages wrap inside the row.
            var textLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textLabel.SetBinding(Label.TextProperty, "Text");
            textLayout.Children.Add(textLabel);

            rowLayout.Children.Add(textLayout);
            messageLayout.Children.Add(rowLayout);

            var cellGrid = new Grid();
            cellGrid.Children.Add(messageLayout);

            return new ViewCell { View = cellGrid };
        }

        /// <summary>
        /// Looks in the page's own resources first, then in the application's resources. A
        /// page-level entry under the key ends the search even if it is not a converter. In that
        /// case the "as" cast yields null and the application dictionary is never checked.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
                return pageValue as IValueConverter;

            // The null-conditional guards against there being no current Application object, for
            // example if a cell is built before the app is set up.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as IValueConverter;

            // Reached when neither dictionary has the key. The Binding above then gets a null
            // converter.
            return null;
        }
	}
}
