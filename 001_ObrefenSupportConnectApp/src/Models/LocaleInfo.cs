/*
 * Holds a country code and a language code as two strings.
 */
using System;
namespace Obrefen.Support.ConnectApp.Models
{
    public class LocaleInfo
    {
        public String CountryCode { get; set; }

        public String LanguageCode { get; set; }
    }
}
