// Stand-ins of the phone for the platform services that the Android head provides.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(HostLocalize))]
[assembly: Dependency(typeof(HostLocaleManager))]
[assembly: Dependency(typeof(HostAnalyticsService))]
[assembly: Dependency(typeof(HostKeyboardDismissalService))]

namespace Obrefen.Support.ConnectApp.Host
{
    /// <summary>
    /// The device's language is the process culture; a process with none set has en-US, as a phone always has one.
    /// </summary>
    public class HostLocalize : ILocalize
    {
        public static CultureInfo DeviceCulture =>
            string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;

        public CultureInfo GetCurrentCultureInfo() => DeviceCulture;

        public void SetLocale(CultureInfo cultureInfo = null)
        {
            var culture = cultureInfo ?? GetCurrentCultureInfo();
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }

    public class HostLocaleManager : ILocaleManager
    {
        public LocaleInfo GetCurrentLocale()
        {
            var culture = HostLocalize.DeviceCulture;
            return new LocaleInfo { CountryCode = new RegionInfo(culture.Name).TwoLetterISORegionName, LanguageCode = culture.TwoLetterISOLanguageName };
        }
    }

    /// <summary>
    /// Keeps every screen, event and user property it is sent, oldest first.
    /// </summary>
    public class HostAnalyticsService : IAnalyticsService
    {
        public static List<string> Events { get; } = new List<string>();

        static void Add(string entry)
        {
            lock (Events)
            {
                Events.Add(entry);
            }
        }

        public void PushFirebaseScreen(string screenName) => Add("screen " + screenName);

        public void PushFirebaseEvent(string eventName) => Add("event " + eventName);

        public void PushFirebaseEvent(string eventName, string key, string value) => Add($"event {eventName} {key}={value}");

        public void PushFirebaseUserProperty(string key, string value) => Add($"property {key}={value}");
    }

    /// <summary>
    /// There is no on-screen keyboard here.
    /// </summary>
    public class HostKeyboardDismissalService : IKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
        }
    }
}
