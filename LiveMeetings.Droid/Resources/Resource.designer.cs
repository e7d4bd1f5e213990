// Ids as aapt assigns them to Resources/ (aapt package -m -S Resources).
namespace Com.BribeRa.LiveMeetings.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
        }

        public partial class Layout
        {
            public const int tabs = 0x7f030000;
            public const int toolbar = 0x7f030001;
        }

        public partial class String
        {
            public const int app_name = 0x7f040000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f050001;
            public const int SplashTheme = 0x7f050000;
        }
    }
}
