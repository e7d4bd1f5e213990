/*
 * Builds the meeting screen in code and keeps in fields the views the page reaches later. The root
 * grid holds a three-row content grid, made of a presentation area, scrolling video tiles and an
 * icon bar, and above it the participant waiting room. Views take their state from bindings to the
 * BindingContext, and taps go to the page's handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.BribeRa.LiveMeetings.Core.ValueConverters;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Com.BribeRa.LiveMeetings.Core.Controls;
using Com.BribeRa.LiveMeetings.Core.Extensions;
using Com.BribeRa.LiveMeetings.Core.Views;
using Com.BribeRa.Mobile.Theme;

using Microsoft.AppCenter.Crashes;
using BribeRa.Mobile.Helpers.Pages;

namespace Com.BribeRa.LiveMeetings.Core.Pages
{
    public partial class MeetingsPage : OrientationAwarePage, IMeetingsPage
    {
        /// <summary>
        /// ContentGrid splits height 6:3:1; for example, 1000 units of height give rows of 600, 300
        /// and 100.
        /// </summary>
        private Grid ContentGrid, PresentationGrid;
        private Frame PresentationFrame;
        private RowDefinition PresenterControlRow;
        private StackLayout PresenterControls, ButtonBar;
        private ScrollView VideoLayout;
        private FlexLayout FlexGrid;
        private SvgCachedImage TextNoShare;
        private CachedImage ImageSlideCurrent;
        private VideoPlayer VideoSlide;
        private ParticipantStream DesktopStream;
        private WebView WebViewShare;
        private Whiteboard Whiteboard;
        private Button StartButton;
        private ThemeImage EndPresentation, ImagePresentations, ImageChat, ImageParticipant, ImageWhiteboard, ImageInvite, ImageQuestion;
        /// <summary>
        /// The owner and the presenter each get a HostView and a ParticipantView, bound to the same
        /// name and invite hash, and all four start hidden.
        /// </summary>
        private HostView OwnerStream, HostStream;
        private ParticipantView OwnerVideo, HostVideo;
        private AttendeePod UserPod;

        /// <summary>
        /// Builds the page in code; the participant waiting room is added to the root grid last, so
        /// it draws over the meeting content when shown.
        /// </summary>
        private void InitializeComponent()
        {
            var opacityConverter = new ImageOpacityValueConverter();
            Resources = new ResourceDictionary();
            Resources.Add("OpacityConverter", opacityConverter);
            Style = (Style)Application.Current.Resources[ThemeConstants.NavigationPageKey];
            this.SetBinding(TitleProperty, "Meeting.Title");

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            ContentGrid = new Grid();
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Presentation area
            PresentationFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8)
            };
            PresentationFrame.SetBinding(BackgroundColorProperty, "MeetingBackgroundColor");
            Grid.SetRow(PresentationFrame, 0);
            Grid.SetColumn(PresentationFrame, 0);
            Grid.SetColumnSpan(PresentationFrame, 3);

            PresentationGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            PresentationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            PresenterControlRow = new RowDefinition { Height = new GridLength(30) };
            PresentationGrid.RowDefinitions.Add(PresenterControlRow);

            var presentationBackground = new Grid { Padding = new Thickness(20) };
            TextNoShare = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BitmapOptimizations = true,
                Aspect = Aspect.AspectFit
            };
            TextNoShare.SetBinding(CachedImage.SourceProperty, "MeetingBackgroundUrl");
            presentationBackground.Children.Add(TextNoShare);
            var presentationOverlay = new BoxView { Opacity = 0.7 };
            presentationOverlay.SetBinding(BackgroundColorProperty, "MeetingBackgroundColor");
            presentationBackground.Children.Add(presentationOverlay);
            PresentationGrid.Children.Add(presentationBackground);

            ImageSlideCurrent = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = false,
                BitmapOptimizations = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill,
                IsVisible = false
            };
            Grid.SetRow(ImageSlideCurrent, 0);
            PresentationGrid.Children.Add(ImageSlideCurrent);

            VideoSlide = new VideoPlayer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            Grid.SetRow(VideoSlide, 0);
            PresentationGrid.Children.Add(VideoSlide);

            DesktopStream = new ParticipantStream
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            DesktopStream.SetBinding(ParticipantStream.InviteHashProperty, "DesktopStreamName");
            Grid.SetRow(DesktopStream, 0);
            PresentationGrid.Children.Add(DesktopStream);

            WebViewShare = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            Grid.SetRow(WebViewShare, 0);
            PresentationGrid.Children.Add(WebViewShare);

            Whiteboard = new Whiteboard
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Whiteboard.SetBinding(IsVisibleProperty, "ShowWhiteboard");
            Whiteboard.SetBinding(Whiteboard.AllowEditProperty, "AllowWhiteboard");
            Whiteboard.SetBinding(Whiteboard.LineColorProperty, "WhiteboardColor");
            Whiteboard.SetBinding(Whiteboard.MarkerProperty, "WhiteboardMarker");
            Whiteboard.SetBinding(Whiteboard.LineThicknessProperty, "WhiteboardPenWidth");
            Grid.SetRow(Whiteboard, 0);
            PresentationGrid.Children.Add(Whiteboard);

            // Waiting room shown to the meeting owner
            var ownerWaitingRoom = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            ownerWaitingRoom.SetBinding(IsVisibleProperty, "ShowOwnerWaitingRoom");
            Grid.SetRow(ownerWaitingRoom, 0);
            var ownerWaitingFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                Padding = new Thickness(20),
                HasShadow = false
            };
            var ownerWaitingContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ownerWaitingContent.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = (string)new TranslateExtension { Text = "MeetingNotStartedOwner" }.ProvideValue(null)
            });
            StartButton = new Button
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                Text = (string)new TranslateExtension { Text = "StartMeeting" }.ProvideValue(null),
                WidthRequest = 400
            };
            StartButton.Clicked += OnStartButtonClicked;
            ownerWaitingContent.Children.Add(StartButton);
            ownerWaitingFrame.Content = ownerWaitingContent;
            ownerWaitingRoom.Children.Add(ownerWaitingFrame);
            PresentationGrid.Children.Add(ownerWaitingRoom);

            // Slide navigation for the presenter
            PresenterControls = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 16
            };
            PresenterControls.SetBinding(IsVisibleProperty, "ShowPresenterControls");
            Grid.SetRow(PresenterControls, 1);

            var previousSlideImage = new ThemeImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("ic_previous_black_24dp")
            };
            previousSlideImage.SetBinding(OpacityProperty, new Binding("AllowPreviousSlide", converter: opacityConverter));
            var previousSlideTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            previousSlideTap.Tapped += OnPreviousSlideTapped;
            previousSlideImage.GestureRecognizers.Add(previousSlideTap);
            PresenterControls.Children.Add(previousSlideImage);

            var slideNumberLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            slideNumberLabel.SetBinding(Label.TextProperty, "CurrentSlideNumber");
            PresenterControls.Children.Add(slideNumberLabel);

            var nextSlideImage = new ThemeImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("ic_next_black_24dp")
            };
            nextSlideImage.SetBinding(OpacityProperty, new Binding("AllowNextSlide", converter: opacityConverter));
            var nextSlideTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            nextSlideTap.Tapped += OnNextSlideTapped;
            nextSlideImage.GestureRecognizers.Add(nextSlideTap);
            PresenterControls.Children.Add(nextSlideImage);
            PresentationGrid.Children.Add(PresenterControls);

            EndPresentation = new ThemeImage
            {
                Source = ImageSource.FromFile("ic_close_black_24dp"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            EndPresentation.SetBinding(IsVisibleProperty, "ShowPresenterControls");
            Grid.SetRow(EndPresentation, 0);
            var endPresentationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            endPresentationTap.Tapped += OnEndPresentationTapped;
            EndPresentation.GestureRecognizers.Add(endPresentationTap);
            PresentationGrid.Children.Add(EndPresentation);

            var paletteImage = new ThemeImage
            {
                Source = ImageSource.FromFile("ic_palette_black_24dp"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            paletteImage.SetBinding(IsVisibleProperty, "ShowWhiteboardPalette");
            Grid.SetRow(paletteImage, 1);
            var paletteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            paletteTap.Tapped += OnPaletteTapped;
            paletteImage.GestureRecognizers.Add(paletteTap);
            PresentationGrid.Children.Add(paletteImage);

            PresentationFrame.Content = PresentationGrid;
            ContentGrid.Children.Add(PresentationFrame);

            // Video tiles
            FlexGrid = new FlexLayout
            {
                AlignItems = FlexAlignItems.Start,
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            OwnerStream = new HostView
            {
                HeightRequest = 75,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            FlexLayout.SetBasis(OwnerStream, new FlexBasis(0.25f, true));
            OwnerStream.SetBinding(HostView.ParticipantNameProperty, "OwnerName");
            OwnerStream.SetBinding(HostView.InviteHashProperty, "OwnerInviteHash");
            OwnerStream.SetBinding(HostView.ShowOverlayProperty, "ShowOwnerOverlay");
            FlexGrid.Children.Add(OwnerStream);

            OwnerVideo = new ParticipantView
            {
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FlexLayout.SetBasis(OwnerVideo, new FlexBasis(0.25f, true));
            OwnerVideo.SetBinding(ParticipantView.ShowOverlayProperty, "ShowOwnerOverlay");
            OwnerVideo.SetBinding(ParticipantView.ParticipantNameProperty, "OwnerName");
            OwnerVideo.SetBinding(ParticipantView.InviteHashProperty, "OwnerInviteHash");
            OwnerVideo.SetValue(ParticipantView.AllowControlsProperty, false);
            OwnerVideo.IsVisible = false;
            FlexGrid.Children.Add(OwnerVideo);

            HostStream = new HostView
            {
                HeightRequest = 75,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            FlexLayout.SetBasis(HostStream, new FlexBasis(0.25f, true));
            HostStream.SetBinding(HostView.ParticipantNameProperty, "PresenterName");
            HostStream.SetBinding(HostView.InviteHashProperty, "PresenterInviteHash");
            HostStream.SetBinding(HostView.ShowOverlayProperty, "ShowPresenterOverlay");
            FlexGrid.Children.Add(HostStream);

            HostVideo = new ParticipantView
            {
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FlexLayout.SetBasis(HostVideo, new FlexBasis(0.25f, true));
            HostVideo.SetBinding(ParticipantView.ParticipantNameProperty, "PresenterName");
            HostVideo.SetBinding(ParticipantView.InviteHashProperty, "PresenterInviteHash");
            HostVideo.SetBinding(ParticipantView.ShowOverlayProperty, "ShowPresenterOverlay");
            HostVideo.SetValue(ParticipantView.AllowControlsProperty, false);
            HostVideo.IsVisible = false;
            FlexGrid.Children.Add(HostVideo);

            UserPod = new AttendeePod { HeightRequest = 75 };
            FlexLayout.SetBasis(UserPod, new FlexBasis(0.25f, true));
            UserPod.AttendeeName = (string)new TranslateExtension { Text = "CameraLabelYou" }.ProvideValue(null);
            UserPod.SetBinding(AttendeePod.ShowOverlayProperty, "ShowCameraOverlay");
            UserPod.SetValue(AttendeePod.AllowControlsProperty, true);
            UserPod.SetBinding(IsVisibleProperty, "CameraOn");
            FlexGrid.Children.Add(UserPod);

            VideoLayout = new ScrollView { Content = FlexGrid };
            ContentGrid.Children.Add(VideoLayout);

            // Button bar
            ButtonBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 20
            };
            Grid.SetRow(ButtonBar, 2);
            Grid.SetColumn(ButtonBar, 0);
            Grid.SetColumnSpan(ButtonBar, 3);

            var micImage = new ThemeImage();
            micImage.SetBinding(CachedImage.SourceProperty, "MicImage");
            micImage.SetBinding(OpacityProperty, new Binding("AllowCameraControls", converter: opacityConverter));
            var micTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            micTap.Tapped += OnMicTapped;
            micImage.GestureRecognizers.Add(micTap);
            ButtonBar.Children.Add(micImage);

            var cameraImage = new ThemeImage();
            cameraImage.SetBinding(CachedImage.SourceProperty, "CameraImage");
            cameraImage.SetBinding(OpacityProperty, new Binding("AllowCameraControls", converter: opacityConverter));
            var cameraTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            cameraTap.Tapped += OnVideoTapped;
            cameraImage.GestureRecognizers.Add(cameraTap);
            ButtonBar.Children.Add(cameraImage);

            var cameraSwitchImage = new ThemeImage();
            cameraSwitchImage.SetBinding(CachedImage.SourceProperty, "CameraSwitchImage");
            cameraSwitchImage.SetBinding(OpacityProperty, new Binding("AllowCameraControls", converter: opacityConverter));
            var cameraSwitchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            cameraSwitchTap.Tapped += OnCameraSwitchTapped;
            cameraSwitchImage.GestureRecognizers.Add(cameraSwitchTap);
            ButtonBar.Children.Add(cameraSwitchImage);

            ImagePresentations = new ThemeImage { Source = ImageSource.FromFile("ic_slideshow_white_24dp") };
            ImagePresentations.SetBinding(IsVisibleProperty, "AllowPresentations");
            var presentationsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            presentationsTap.Tapped += OnPresentationsTapped;
            ImagePresentations.GestureRecognizers.Add(presentationsTap);
            ButtonBar.Children.Add(ImagePresentations);

            ImageChat = new ThemeImage { Source = ImageSource.FromFile("ic_chat_white_24dp") };
            ImageChat.SetBinding(OpacityProperty, new Binding("AllowChat", converter: opacityConverter));
            var chatTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            chatTap.Tapped += OnChatTapped;
            ImageChat.GestureRecognizers.Add(chatTap);
            ButtonBar.Children.Add(ImageChat);

            ImageParticipant = new ThemeImage { Source = ImageSource.FromFile("ic_people_white_24dp") };
            ImageParticipant.SetBinding(OpacityProperty, new Binding("AllowParticipants", converter: opacityConverter));
            var participantsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            participantsTap.Tapped += OnParticipantsTapped;
            ImageParticipant.GestureRecognizers.Add(participantsTap);
            ButtonBar.Children.Add(ImageParticipant);

            ImageWhiteboard = new ThemeImage { Source = ImageSource.FromFile("ic_paint_white_24dp") };
            ImageWhiteboard.SetBinding(IsVisibleProperty, "AllowWhiteboard");
            var whiteboardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            whiteboardTap.Tapped += OnWhiteboardTapped;
            ImageWhiteboard.GestureRecognizers.Add(whiteboardTap);
            ButtonBar.Children.Add(ImageWhiteboard);

            ImageInvite = new ThemeImage { Source = ImageSource.FromFile("ic_settings_black_24dp") };
            ImageInvite.SetBinding(IsVisibleProperty, "AllowMeetingInvites");
            var inviteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            inviteTap.Tapped += OnInviteTapped;
            ImageInvite.GestureRecognizers.Add(inviteTap);
            ButtonBar.Children.Add(ImageInvite);

            ImageQuestion = new ThemeImage { Source = ImageSource.FromFile("ic_question_white_24dp") };
            ImageQuestion.SetBinding(OpacityProperty, new Binding("QuestionsVisible", converter: opacityConverter));
            ImageQuestion.SetBinding(IsVisibleProperty, "ShowQuestionsOnIconRow");
            var questionsTap = new TapGestureRecognizer();
            questionsTap.Tapped += OnShowQuestionsTapped;
            ImageQuestion.GestureRecognizers.Add(questionsTap);
            ButtonBar.Children.Add(ImageQuestion);

            ContentGrid.Children.Add(ButtonBar);
            rootGrid.Children.Add(ContentGrid);

            // Waiting room shown to participants
            var participantWaitingRoom = new Grid
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            participantWaitingRoom.SetBinding(BackgroundColorProperty, "WaitingRoomBackgroundColor");
            participantWaitingRoom.SetBinding(IsVisibleProperty, "ShowParticipantWaitingRoom");

            var waitingBackground = new Grid { Padding = new Thickness(20) };
            var waitingBackgroundImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BitmapOptimizations = true,
                Aspect = Aspect.AspectFit
            };
            waitingBackgroundImage.SetBinding(CachedImage.SourceProperty, "MeetingBackgroundUrl");
            waitingBackground.Children.Add(waitingBackgroundImage);
            var waitingOverlay = new BoxView { Opacity = 0.7 };
            waitingOverlay.SetBinding(BackgroundColorProperty, "MeetingBackgroundColor");
            waitingBackground.Children.Add(waitingOverlay);
            participantWaitingRoom.Children.Add(waitingBackground);

            var waitingFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                HasShadow = false
            };
            var waitingContent = new StackLayout { Orientation = StackOrientation.Horizontal };
            waitingContent.Children.Add(new ThemeImage
            {
                Source = ImageSource.FromFile("ic_alarm_black_24dp"),
                WidthRequest = 40
            });
            var waitingText = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 0, 0)
            };
            waitingText.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Text = (string)new TranslateExtension { Text = "MeetingNotStartedTitle" }.ProvideValue(null)
            });
            waitingText.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = (string)new TranslateExtension { Text = "MeetingNotStarted" }.ProvideValue(null),
                LineBreakMode = LineBreakMode.WordWrap
            });
            waitingContent.Children.Add(waitingText);
            waitingFrame.Content = waitingContent;
            participantWaitingRoom.Children.Add(waitingFrame);
            rootGrid.Children.Add(participantWaitingRoom);

            Content = rootGrid;
        }
    }
}
