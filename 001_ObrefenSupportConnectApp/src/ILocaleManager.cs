/*
 * Contract with one call that returns the current locale as LocaleInfo.
 */
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp
{
    public interface ILocaleManager
    {
        LocaleInfo GetCurrentLocale();
    }
}
