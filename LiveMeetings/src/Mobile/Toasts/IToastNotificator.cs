using System;
using System.Threading.Tasks;

namespace Com.BribeRa.Mobile.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Warning,
        Error,
        Success,
        Disconnected,
        ReconnectFailed,
        ReconnectSuccess
    }

    /// <summary>
    /// Shows a toast on the device; each platform registers its own implementation.
    /// </summary>
    public interface IToastNotificator
    {
        /// <summary>
        /// Completes when the toast is gone; true when the user tapped it.
        /// </summary>
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
