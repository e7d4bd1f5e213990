// Stand-in for the parts of Mono.Android that MainActivity names: an Activity with its Intent and
// Window, Bundle, the manifest attributes and enums, Log; and OpenTok's Session and Stream.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string message)
        {
            // Always returns 0 in this stub; Android's Log.d returns the number of bytes written.
            Xamarin.Forms.Platform.Android.Host.Write("LOG " + tag + ": " + message);
            return 0;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        BroughtToFront = 0x400000,
        NewTask = 0x10000000
    }

    public class Context
    {
    }

    /// <summary>
    /// A link (Data) and the flags the launcher set.
    /// </summary>
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string dataString = null, ActivityFlags flags = 0)
        {
            DataString = dataString;
            Flags = flags;
        }

        public string DataString { get; }

        public Uri Data => string.IsNullOrEmpty(DataString) ? null : new Uri(DataString, UriKind.RelativeOrAbsolute);

        public ActivityFlags Flags { get; set; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }

    public class View
    {
        public string ContentDescription { get; set; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public string[] Categories { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Views.Window Window { get; } = new Views.Window();

        public int ThemeResId { get; private set; }

        /// <summary>
        /// What Android does to start the activity, and to hand it a new intent.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public virtual void SetTheme(int resId)
        {
            ThemeResId = resId;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// This stub stores the new intent as Intent; Android's onNewIntent leaves the activity's
        /// intent unchanged unless the activity calls SetIntent itself.
        /// </summary>
        protected virtual void OnNewIntent(Intent intent)
        {
            Intent = intent;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Com.Opentok.Android
{
    public class Session
    {
        public string SessionId { get; set; }
    }

    public class Stream
    {
        public string StreamId { get; set; }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; private set; }

        /// <summary>
        /// The bundle is ignored here; the plugin's Init also registers activity lifecycle
        /// callbacks, so it follows later activities, while this stub keeps only the activity
        /// passed in.
        /// </summary>
        public void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            Activity = activity;
        }
    }
}
