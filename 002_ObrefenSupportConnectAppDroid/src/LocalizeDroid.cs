using System.Globalization;
using System.Threading;
using Obrefen.Support.ConnectApp.Droid;
using Obrefen.Support.ConnectApp.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocalizeDroid))]

namespace Obrefen.Support.ConnectApp.Droid
{
    /// <summary>
    /// The app's language from the device: the culture of the Java default locale.
    /// </summary>
    public class LocalizeDroid : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToLanguageTag());
            }
            catch (CultureNotFoundException)
            {
                // A region .NET does not know still has a language it knows.
                return new CultureInfo(locale.Language);
            }
        }

        /// <summary>
        /// Null sets the device's culture.
        /// </summary>
        public void SetLocale(CultureInfo cultureInfo = null)
        {
            var culture = cultureInfo ?? GetCurrentCultureInfo();
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
