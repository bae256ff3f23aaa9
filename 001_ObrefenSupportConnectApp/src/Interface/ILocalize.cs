/*
 * Contract to read the current culture or set one; the argument defaults to null.
 */
using System.Globalization;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo cultureInfo = null);
    }
}
