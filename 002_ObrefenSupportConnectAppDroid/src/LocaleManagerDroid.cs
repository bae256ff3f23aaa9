using Obrefen.Support.ConnectApp.Droid;
using Obrefen.Support.ConnectApp.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocaleManagerDroid))]

namespace Obrefen.Support.ConnectApp.Droid
{
    /// <summary>
    /// The device's country and language, from the Java default locale, for example "US" and "en".
    /// </summary>
    public class LocaleManagerDroid : ILocaleManager
    {
        public LocaleInfo GetCurrentLocale()
        {
            var locale = Java.Util.Locale.Default;
            return new LocaleInfo { CountryCode = locale.Country, LanguageCode = locale.Language };
        }
    }
}
