/*
 * Builds, in code, the row views for three lists on the tablet meetings page: attendees with the
 * convener's action icons, languages, and shared attachment previews. Each template class holds a
 * root reference to the page, which must be set before LoadDataTemplate runs, because the rows
 * wire their taps to the page's handlers and read its color resources. LoadDataTemplate returns a
 * new ViewCell on each call, so every row gets its own views. The tappable icons show or hide
 * through a bound property of the row item and hand that item to the page handler through the
 * tap's command parameter.
 */
using System;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Extensions;
using Com.BribeRa.LiveMeetings.Core.Services;
using Com.BribeRa.Mobile.Theme;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using BribeRa.Mobile.Helpers.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    /// <inheritdoc cref="IMeetingsPage" />
    public partial class MeetingsPageTablet : OrientationAwarePage, IMeetingsPage
    {
        /// <summary>
        /// Creates a right-aligned icon that is shown depending on <paramref name="visibilityPath"/>
        /// and passes its binding context to <paramref name="tapped"/> when tapped.
        /// </summary>
        private static ThemeImage CreateTappableIcon(string visibilityPath, EventHandler tapped)
        {
            var icon = new ThemeImage
            {
                HorizontalOptions = LayoutOptions.End
            };
            // The path is a property of the row's binding context, so one row item can show some
            // actions and hide others.
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            var tap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            tap.Tapped += tapped;
            // Binding to "." makes the command parameter the row item itself, inherited from the
            // icon. Handlers can then tell which attendee or language was tapped without looking
            // at the sender's parent views.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            icon.GestureRecognizers.Add(tap);

            return icon;
        }

        /// <summary>
        /// Looks up a color resource on the page first and then on the application.
        /// </summary>
        private Color FindColorResource(string key)
        {
            // Page resources win over application resources with the same key. The cast throws if
            // the stored value is not a Color.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;

            // Falls back to the application dictionary, whose indexer throws when the key is
            // missing there too.
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Row of the attendee list with the convener's actions.
        /// </summary>
        private sealed class AttendeeActionsTemplate
        {
            /// <summary>
            /// Must be assigned before LoadDataTemplate, since every icon's tap handler is a method
            /// of this page.
            /// </summary>
            internal MeetingsPageTablet root;

            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, "NameAndDescriptor");

                // CreateTappableIcon has already bound visibility; this only adds the image
                // source, which changes with the attendee's mic state.
                var micIcon = CreateTappableIcon("AllowMute", root.OnToggleAttendeeMicTapped);
                micIcon.SetBinding(CachedImage.SourceProperty, "MicIcon");

                var cameraIcon = CreateTappableIcon("AllowToggleAttendeePod", root.OnToggleAttendeePodTapped);
                cameraIcon.SetBinding(CachedImage.SourceProperty, "CameraIcon");

                var presenterIcon = CreateTappableIcon("AllowMakePresenter", root.OnMakePresenterTapped);
                // Presenter and block icons use fixed images; only their visibility depends on the
                // row item.
                presenterIcon.Source = ImageSource.FromFile("ic_loop_black_24dp");

                var blockIcon = CreateTappableIcon("AllowBlock", root.OnBlockParticipantTapped);
                blockIcon.Source = ImageSource.FromFile("ic_block_black_24dp");

                var content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 8
                };
                // Order of children gives the layout: the name fills the free width and the icons
                // line up at the end, left to right as mic, camera, presenter, block.
                content.Children.Add(nameLabel);
                content.Children.Add(micIcon);
                content.Children.Add(cameraIcon);
                content.Children.Add(presenterIcon);
                content.Children.Add(blockIcon);

                // The outer layout only adds the 16 and 8 padding around the row, so the 8 spacing
                // between icons stays separate from the row's margins.
                var container = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Padding = new Thickness(16, 8, 16, 8)
                };
                container.Children.Add(content);

                return new ViewCell
                {
                    View = container
                };
            }
        }

        /// <summary>
        /// Row of the language list.
        /// </summary>
        private sealed class LanguageTemplate
        {
            internal MeetingsPageTablet root;

            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 18
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                // The language icon is shown only when the row item's Corporate value is true.
                var languageIcon = CreateTappableIcon("Corporate", root.OnLanguageTapped);
                languageIcon.Source = ImageSource.FromFile("ic_language_black_24dp");

                var content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };
                content.Children.Add(nameLabel);
                content.Children.Add(languageIcon);

                var container = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    Padding = new Thickness(0, 8, 8, 8)
                };
                container.Children.Add(content);

                return new ViewCell
                {
                    View = container
                };
            }
        }

        /// <summary>
        /// Preview of a shared attachment; videos get a play marker.
        /// </summary>
        private sealed class AttachmentTemplate
        {
            internal MeetingsPageTablet root;

            internal object LoadDataTemplate()
            {
                // The background color is read once when the cell is built, so a later change to
                // that resource does not reach cells that already exist.
                var preview = new CachedImage
                {
                    BackgroundColor = root.FindColorResource(ThemeConstants.OverlayOpaqueColorKey),
                    HeightRequest = 200,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    DownsampleToViewSize = true,
                    BitmapOptimizations = true
                };
                // The image loads from the item's Url; DownsampleToViewSize decodes it at the
                // view's size rather than full resolution.
                preview.SetBinding(CachedImage.SourceProperty, "Url");

                var playIcon = new CachedImage
                {
                    Source = ImageSource.FromFile("ic_play_arrow_white_48dp"),
                    HeightRequest = 100,
                    WidthRequest = 100,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    BitmapOptimizations = true
                };
                // The play marker is hidden for items whose IsVideo is false, so plain images show
                // no overlay.
                playIcon.SetBinding(VisualElement.IsVisibleProperty, "IsVideo");

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(8),
                    BackgroundColor = Color.White
                };
                // Both children sit in the grid's single cell, so the centered play icon is drawn
                // on top of the preview; adding them in this order keeps the icon above.
                grid.Children.Add(preview);
                grid.Children.Add(playIcon);

                return new ViewCell
                {
                    View = grid
                };
            }
        }
    }
}
