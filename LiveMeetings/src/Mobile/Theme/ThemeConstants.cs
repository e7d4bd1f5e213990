/*
 * String keys shared by theme resources and the code that looks them up: colors, paddings, frame
 * settings, and named text, page and button styles. A key matches by its exact string value, not
 * by the field name, so renaming a field is harmless but changing a value breaks every lookup that
 * uses the old string.
 */
namespace Com.BribeRa.Mobile.Theme
{
    public static class ThemeConstants
    {
        public const string PrimaryColorKey = "PrimaryColor";
        public const string PrimaryDarkColorKey = "PrimaryDarkColor";
        public const string AccentColorKey = "AccentColor";
        /// <summary>
        /// The stored value is PageBackground, not BackgroundColor.
        /// </summary>
        public const string BackgroundColorKey = "PageBackground";
        public const string HeaderTextColorKey = "HeaderText";
        public const string PageTextColorKey = "PageText";
        public const string ButtonTextColorKey = "ButtonText";
        public const string OverlaySolidColorKey = "OverlaySolid";
        public const string OverlayOpaqueColorKey = "OverlayOpaque";
        public const string ListViewSeparatorColorKey = "ListViewSeparatorColor";
        public const string InnerPaddingKey = "InnerPadding";
        public const string OuterPaddingKey = "OuterPadding";
        public const string FrameOutlineColorKey = "FrameOutlineColor";
        public const string FrameHasShadowKey = "FrameHasShadow";
        /// <summary>
        /// The stored value is ModelTopPadding, and resources must use exactly that string.
        /// </summary>
        public const string ModalTopPaddingKey = "ModelTopPadding";
        public const string ModalPageKey = "ModalPage";
        public const string NavigationPageKey = "NavigationPage";
        public const string PageScrollContainerKey = "PageScrollContainer";
        public const string PageStackContainerKey = "PageStackContainer";
        public const string PageFrameContentKey = "PageFrameContent";
        public const string PageStackContentKey = "PageStackContent";
        public const string SectionTextKey = "SectionText";
        public const string PageHeaderTextKey = "PageHeaderText";
        public const string PrimaryColorTextKey = "PrimaryColorText";
        public const string NavHeaderTextKey = "NavHeaderText";
        public const string CopyrightTextKey = "CopyrightText";
        public const string ErrorTextKey = "ErrorText";
        public const string ListGroupHeaderTextKey = "ListGroupHeaderText";
        public const string ListGroupHeaderKey = "ListGroupHeader";
        public const string PrimaryColorBackgroundKey = "PrimaryColorBackground";
        public const string EntryLabelKey = "EntryLabel";
        public const string SecondaryButtonKey = "SecondaryButton";
        public const string SecondaryButtonDestructiveKey = "SecondaryButtonDestructive";
    }
}
