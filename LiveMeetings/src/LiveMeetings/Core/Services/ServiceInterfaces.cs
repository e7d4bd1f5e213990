/*
 * Interfaces for the platform services that shared code calls: app name and version, clipboard,
 * device contacts, current culture, OpenTok session setup, toast alerts and toolbar badges. Each
 * platform supplies its own implementation; TranslateExtension, for instance, resolves
 * ILocalizeService through DependencyService.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Services
{
    public interface IAppInfo
    {
        string AppName { get; }

        int Build { get; }

        string Version { get; }
    }

    public interface IClipboardService
    {
        void Copy(string text);
    }

    public interface IContactService
    {
        Task<IEnumerable<UserContact>> All();

        void Clear();
    }

    public interface ILocalizeService
    {
        CultureInfo GetCurrentCultureInfo();
    }

    public interface IOpenTokService
    {
        Task<bool> CreateSession(string sessionId, string token);

        void Disconnect();
    }

    public interface IToasterService
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }

    public interface IToolbarItemBadgeService
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
